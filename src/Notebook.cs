/*
 * Keeps the notebook's tabs keyed by tab type and shows one at a time. Each NotebookTab registers
 * itself from its Awake, and the notebook opens or hides it at once depending on whether it
 * matches the active tab. OpenTab is the single switching path: it skips a tab whose linked object
 * is inactive by stepping to a neighbour, hides the other tabs, shows the target and raises the
 * change events.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

public class Notebook : MonoBehaviour
{
    private Dictionary<ENotebookTab, NotebookTab> _tabs = new Dictionary<ENotebookTab, NotebookTab>();
    private ENotebookTab _activeTab;
    public ENotebookTab ActiveTab => _activeTab;

    [SerializeField] private UnityEvent _onTabChange;

    public delegate void TabChangeEvent(ENotebookTab oldTab, ENotebookTab newTab);
    public TabChangeEvent OnActiveTabChange;

    public void RegisterTab(ENotebookTab tab, NotebookTab tabObject)
    {
        // Dictionary.Add throws on a second registration of the same tab type; _activeTab starts
        // at the enum's default value, so that tab is the one opened on registration.
        _tabs.Add(tab, tabObject);
        if (_activeTab == tab) 
        {
            OpenTab(_activeTab);
        }
        else 
        {
            CloseTab(tab);
        }
    }

    public void CloseTab(ENotebookTab tab) 
    {
        _tabs[tab].gameObject.SetActive(false);
    }

    public void OpenTab(ENotebookTab tabType, bool closeOtherTabs = true, bool cycleRight = false)
    {
        // A tab type that was never registered falls through to the else branch, which still
        // raises the events and records it as active.
        if(_tabs.ContainsKey(tabType) && !_tabs[tabType].IsLinkedTabEnabled)
        {
            if(cycleRight)
            {
                // Passing cycleRight on keeps a chain of skipped tabs moving right; the left
                // branch uses the defaults, so it keeps moving left.
                OpenTab(_tabs[tabType].RightTab, true, true);
            }
            else
            {
                OpenTab(_tabs[tabType].LeftTab);
            }
        }
        else
        {
            if (closeOtherTabs)
            {
                foreach (KeyValuePair<ENotebookTab, NotebookTab> tab in _tabs)
                {
                    tab.Value.gameObject.SetActive(false);
                }

                if (tabType == ENotebookTab.Locked) 
                {
                    Close();
                }
            }

            if (_tabs.ContainsKey(tabType))
            {
                this.gameObject.SetActive(true);
                _tabs[tabType].gameObject.SetActive(true);
            }

            _onTabChange?.Invoke();
            // Raised before _activeTab is updated, so ActiveTab still returns the old tab inside
            // these listeners.
            OnActiveTabChange?.Invoke(_activeTab, tabType);
            _activeTab = tabType;
        }
    }

    public NotebookTab GetTab(ENotebookTab tab) 
    {
        return _tabs[tab].GetComponent<NotebookTab>();
    }

    public void Open() 
    {
        this.gameObject.SetActive(true);
    }

    public void Close() 
    {
        this.gameObject.SetActive(false);
    }
}
