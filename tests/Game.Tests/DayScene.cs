using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Stubs.Addressables;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The bar scene ("BarPhase") as the calendar and case jobs need it: the calendar, the customer
    /// loader and savers, the seats, the dialogue starter and the Dialogue Manager, with the
    /// customers and calendars registered as the asset database would hold them. Boot runs the real
    /// boot scene first, so the Save System, the scene loader and the loading screen are the game's.
    /// </summary>
    public class DayScene
    {
        public readonly Dictionary<int, Customer> Customers = new Dictionary<int, Customer>();
        public readonly Dictionary<int, Sprite> SeatSprites = new Dictionary<int, Sprite>();
        public readonly List<DefaultCalendar> Calendars = new List<DefaultCalendar>();
        public readonly DialogueDatabase Dialogue = ScriptableObject.CreateInstance<DialogueDatabase>();
        public readonly CustomerDatabase Database = ScriptableObject.CreateInstance<CustomerDatabase>();

        public CalendarManager Manager;
        public CalendarSaver Saver;
        public CustomerLoader Loader;
        public CustomerSeater Seater;
        public CustomerEventStarter Events;
        public DialogueStarter Starter;
        public FinishUpDay Bell;
        public StartDayTweenSequence DayCard;
        public CalendarLuaMethods LuaMethods;
        public List<CustomerSeat> Seats = new List<CustomerSeat>();

        public DayScene()
        {
            Database.Objects = new IndexToCustomerAssetReferenceDictionary();
            Dialogue.actors.Add(new Actor { id = 1, Name = "Player", IsPlayer = true });
        }

        /// <summary>The real boot, up to the main menu.</summary>
        public static void Boot()
        {
            GameInit gameInit = BootScene.Build();
            EngineLoop.RunUntil(() => gameInit == null, 60 * 60);
        }

        /// <summary>A customer asset in the database, with a seating sprite for its seat and a one-line conversation.</summary>
        public Customer AddCustomer(int id, string nameId, ESeat seat = ESeat.DefaultSeat)
        {
            var customer = ScriptableObject.CreateInstance<Customer>();
            customer.name = nameId;
            Inspector.Set(customer, "_customerID", id);
            Inspector.Set(customer, "_customerNameID", nameId);
            Inspector.Set(customer, "_seat", seat);
            foreach (string field in new[] { "_profileSprite", "_suspectProfileSprite", "_indicatorSprite", "_saveSprite" })
            {
                Inspector.Set(customer, field, new AssetReferenceSprite());
            }
            var sprite = new Sprite { name = nameId + "Seated" };
            SeatSprites[id] = sprite;
            for (int i = 0; i < 3; i++)
            {
                customer.SeatingSprites[(ESeat)i] = AssetRegistry.NewReference<AssetReferenceSprite>(sprite);
            }
            Database.Objects[id] = AssetRegistry.NewReference<AssetReferenceT<Customer>>(customer);
            Customers[id] = customer;
            return customer;
        }

        /// <summary>A calendar whose days list, per day, the bar customers (id, day info) and the events (id, event info).</summary>
        public DefaultCalendar AddCalendar(params DefaultDay[] days)
        {
            var calendar = ScriptableObject.CreateInstance<DefaultCalendar>();
            calendar.Days = new List<DefaultDay>(days);
            Calendars.Add(calendar);
            return calendar;
        }

        public DefaultDay Day(params (int id, object info)[] customers)
        {
            var day = new DefaultDay();
            foreach ((int id, object info) in customers)
            {
                if (info is EventInfo eventInfo)
                {
                    day.CustomerEventAssetRefs[Database.Objects[id]] = eventInfo;
                }
                else
                {
                    day.CustomerAssetRefs[Database.Objects[id]] = (DayInfo)info;
                }
            }
            return day;
        }

        /// <summary>Registers the bar and home scenes and loads the bar through the Save System, as the game does.</summary>
        public void Load()
        {
            AssetRegistry.RegisterScene(SceneLoader.DIALOGUESCENE_NAME, _ => Build());
            AssetRegistry.RegisterScene(SceneLoader.HOMESCENE_NAME);
            AssetRegistry.RegisterScene(SceneLoader.CASEENDSCENE_NAME);
            SaveSystem.LoadScene(SceneLoader.DIALOGUESCENE_NAME);
            EngineLoop.RunUntil(() => Manager != null && Saver.AllCalendarData != null && !LoadingScreen.IsOpen, 60 * 30);
        }

        private void Build()
        {
            Seats.Clear();
            var calendarRefs = new List<AssetReferenceT<DefaultCalendar>>();
            Calendars.ForEach(c => calendarRefs.Add(AssetRegistry.NewReference<AssetReferenceT<DefaultCalendar>>(c)));

            GameObject canvas = Inactive("Main Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<UIWindowStack>();
            Inspector.Set(canvas.AddComponent<UICanvas>(), "_canvasType", ECanvasType.Main);

            GameObject dialogueManager = Inactive("Dialogue Manager");
            var controller = dialogueManager.AddComponent<DialogueSystemController>();
            controller.initialDatabase = Dialogue;
            controller.displaySettings.subtitleSettings.continueButton = ContinueButtonMode.Always;

            GameObject savers = Inactive("Savers");
            Saver = Child(savers, "Calendar").AddComponent<CalendarSaver>();
            var customerSaver = Child(savers, "Customers").AddComponent<CustomerSaver>();
            var activeSaver = Child(savers, "ActiveCustomer").AddComponent<ActiveCustomerSaver>();
            activeSaver.CurrentActiveCustomerData = new ActiveCustomerData();

            GameObject loaderObject = Inactive("CustomerLoader");
            Loader = loaderObject.AddComponent<CustomerLoader>();
            Inspector.Set(Loader, "_customerDatabaseAssetRef", AssetRegistry.NewReference<AssetReferenceT<CustomerDatabase>>(Database));
            Inspector.Set(customerSaver, "_customerLoader", Loader);

            GameObject fadeObject = Inactive("SeatingFade");
            var fade = fadeObject.AddComponent<CustomerSeatingFade>();
            Inspector.Set(fade, "_fadeIOImage", fadeObject.AddComponent<Image>());

            GameObject calendar = Inactive("Calendar");
            Events = calendar.AddComponent<CustomerEventStarter>();
            Manager = calendar.AddComponent<CalendarManager>();
            Inspector.Set(Manager, "_calendarSaver", Saver);
            Inspector.Set(Manager, "_customerLoader", Loader);
            Inspector.Set(Manager, "_customerSaver", customerSaver);
            Inspector.Set(Manager, "_customerSeatingFade", fade);
            Inspector.Set(Manager, "_activeCustomerSaver", activeSaver);
            Inspector.Set(Manager, "_calenders", calendarRefs);
            Inspector.Set(Saver, "_calendarManager", Manager);

            GameObject selectorObject = Inactive("Selector");
            var selector = selectorObject.AddComponent<GameObjectSelector>();
            Inspector.Set(selector, "_interactInputAction", InputActionReference.Create(new InputAction("Interact", InputActionType.Button)));

            GameObject dialogue = Inactive("DialogueStarter");
            var dialogueLoader = dialogue.AddComponent<DialogueLoader>();
            dialogue.AddComponent<DialogueEntryHelper>();
            Starter = dialogue.AddComponent<DialogueStarter>();
            Inspector.Set(dialogueLoader, "_calendarSaver", Saver);
            Inspector.Set(dialogueLoader, "_customerLoader", Loader);
            Inspector.Set(Starter, "_customerSaver", customerSaver);
            Inspector.Set(Starter, "_activeCustomerSaver", activeSaver);
            Inspector.Set(Starter, "_gameobjectSelector", selector);
            Inspector.Set(Starter, "_calendarSaver", Saver);
            Inspector.Set(Starter, "_customerLoader", Loader);
            Inspector.Set(Events, "_dialogueStarter", Starter);

            GameObject seaterObject = Inactive("Seater");
            Seater = seaterObject.AddComponent<CustomerSeater>();
            var seats = new List<Seat>();
            for (int i = 0; i < 3; i++)
            {
                GameObject seatObject = Child(seaterObject, "Seat" + i);
                seatObject.AddComponent<SpriteRenderer>();
                seatObject.AddComponent<GameObjectSelectable>();
                seatObject.AddComponent<SwapMaterialOnSelected>();
                var seat = seatObject.AddComponent<CustomerSeat>();
                Inspector.Set(seat, "_seatNumber", (ESeat)i);
                Inspector.Set(seat, "_calendarManager", Manager);
                Inspector.Set(seat, "_customerEventStarter", Events);
                Inspector.Set(seat, "_dialogueStarter", Starter);
                seats.Add(seat);
                Seats.Add(seat);
            }
            Inspector.Set(Seater, "_customerSeats", seats);
            Inspector.Set(Seater, "_dialogueStarter", Starter);
            Inspector.Set(Seater, "_calendarManager", Manager);
            Inspector.Set(Seater, "_activeCustomerSaver", activeSaver);
            foreach (string field in new[] { "_barAmbience", "_highActivityBarAmbience", "_mediumActivityBarAmbience", "_lowActivityBarAmbience" })
            {
                Inspector.Set(Seater, field, Sound(field));
            }
            Inspector.Set(Starter, "_customerSeater", Seater);

            foreach (GameObject root in new[] { canvas, dialogueManager, savers, loaderObject, fadeObject, calendar, selectorObject, dialogue, seaterObject })
            {
                root.SetActive(true);
            }
        }

        /// <summary>A looping one-clip collection, as the bar's ambience assets are.</summary>
        public static AudioClipCollection Sound(string name)
        {
            var collection = ScriptableObject.CreateInstance<AudioClipCollection>();
            collection.name = name;
            AudioClip clip = AudioClip.Create(name, 44100, 2, 44100, false);
            Inspector.Set(collection, "_playType", EPlayType.Looping);
            Inspector.Set(collection, "_audioClips", new List<AssetReferenceT<AudioClip>> { AssetRegistry.NewReference<AssetReferenceT<AudioClip>>(clip) });
            return collection;
        }

        public static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
