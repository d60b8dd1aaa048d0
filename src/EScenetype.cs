/*
 * Seven scene kinds, with Invalid at 0 so an unset field never names a real scene.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

public enum EScenetype
{
    Invalid,
    MainMenu,
    Dialogue,
    DrinkMixing,
    HomeDemo,
    CaseEnd,
    Home
}
