/*
 * Drives ZalnoviaScreenManager through EngineHost's frame loop with a hand-built copy of the boot
 * scene. The constructor resets the engine host and points persistent data at a fresh temporary
 * folder. It then sets up an inactive Game registered as the singleton, an event system, and
 * screen and popup prefabs registered in Resources. Last, it builds the manager, fills its private
 * arrays and only then activates it. The tests open screens and a popup through the manager's
 * static calls and send the back event through EventRouter. After each step they run a few frames
 * so the changes take effect.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// ZalnoviaScreenManager driven through the frame loop as the boot scene holds it: its object with
/// the serialized screen, popup and overlay arrays, the screens' prefabs in Resources and an event
/// system for the device back key.
/// </summary>
public class ScreenManagerTests
{
    private readonly ZalnoviaScreenManager m_manager;

    public ScreenManagerTests()
    {
        // xUnit builds a new instance for each test, so every test starts from a reset host and a
        // new scene.
        EngineHost.Reset();
        // A unique folder per instance keeps any saved data from one test out of the next.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid().ToString("N"));

        // The scene's Game, kept inactive so it does not boot: the manager only reads its FTUE.
        var game = new GameObject("Game");
        game.SetActive(false);
        Host.FirstScene.Set(game.AddComponent<Game>(), "m_ftue", game.AddComponent<FTUEManager>());
        // Game's static singleton field is set by reflection, so lookups of the Game find this
        // inactive instance even though it never boots.
        typeof(ZalnoviaSingleton<Game>).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, game.GetComponent<Game>());

        // The event system is what the back event's raycast goes through.
        new GameObject("EventSystem", typeof(EventSystem));

        // Prefabs are kept under an inactive object, as assets outside the scene.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // The intro prefab gets a Skip child wired into m_skipButton; the first test expects that
        // child to be hidden once the screen opens.
        UIFTUEIntroScreen intro = Prefab<UIFTUEIntroScreen>(prefabs, "UI/Screens/FTUEIntro", 0);
        var skipButton = new GameObject("Skip");
        skipButton.transform.SetParent(intro.transform, false);
        Host.FirstScene.Set(intro, "m_skipButton", skipButton);
        // Sorting order 10 puts the footage screen above the intro screen's 0.
        Prefab<UIFootageCaptureScreen>(prefabs, "UI/Screens/FootageCapture", 10);
        Prefab<UIConfirmPopup>(prefabs, "UI/Popups/Confirm", 0);

        // The manager's object stays inactive until its screen, popup and overlay arrays are set,
        // so the component does not run before that data is there.
        var ui = new GameObject("ZalnoviaUI");
        ui.SetActive(false);
        m_manager = ui.AddComponent<ZalnoviaScreenManager>();
        Host.FirstScene.Set(m_manager, "m_screens", new[]
        {
            Resource(ScreenNames.FTUEIntroScreenFacebook, "UI/Screens/FTUEIntro", ZalnoviaScreenManager.EnumToResourceIndex(ScreenNames.FTUEIntroScreenFacebook)),
            Resource(ScreenNames.FootageCaptureScreen, "UI/Screens/FootageCapture", ZalnoviaScreenManager.EnumToResourceIndex(ScreenNames.FootageCaptureScreen)),
        });
        Host.FirstScene.Set(m_manager, "m_popups", new[]
        {
            Resource(PopupNames.ConfirmPopup, "UI/Popups/Confirm", ZalnoviaScreenManager.EnumToResourceIndex(PopupNames.ConfirmPopup)),
        });
        // Overlays get an empty array rather than null, even though this setup defines none.
        Host.FirstScene.Set(m_manager, "m_overlays", new ScreenResource[0]);
        ui.SetActive(true);
        RunFrames();
    }

    [Fact]
    public void GoToScreenOpensTheScreenFromResourcesAndClosesThePreviousOne()
    {
        ZalnoviaScreenManager.GoToScreen(ScreenNames.FTUEIntroScreenFacebook);
        // Opening a screen takes frames, so the asserts come only after RunFrames.
        RunFrames();

        ZalnoviaScreenBase intro = m_manager.CurrentScreen;
        Assert.IsType<UIFTUEIntroScreen>(intro);
        Assert.True(intro.IsOpen);
        Assert.Same(m_manager.transform, intro.transform.parent);
        Assert.False(intro.transform.Find("Skip").gameObject.activeSelf);

        ZalnoviaScreenManager.GoToScreen(ScreenNames.FootageCaptureScreen);
        RunFrames();

        ZalnoviaScreenBase footage = m_manager.CurrentScreen;
        Assert.IsType<UIFootageCaptureScreen>(footage);
        // Source records the screen this one replaced, and back later returns to it.
        Assert.Equal(ScreenNames.FTUEIntroScreenFacebook, footage.Source);
        Assert.True(footage.Canvases[0].enabled);
        Assert.False(intro.IsOpen);
        // The replaced screen is closed and its canvas turned off, not merely drawn under the new
        // one.
        Assert.False(intro.Canvases[0].enabled);
    }

    [Fact]
    public void PopupStacksOverTheScreenAndBackClosesItBeforeGoingBack()
    {
        ZalnoviaScreenManager.GoToScreen(ScreenNames.FTUEIntroScreenFacebook);
        RunFrames();
        ZalnoviaScreenBase intro = m_manager.CurrentScreen;
        ZalnoviaScreenManager.GoToScreen(ScreenNames.FootageCaptureScreen);
        RunFrames();
        ZalnoviaScreenBase footage = m_manager.CurrentScreen;

        int cancelled = 0;
        // The last argument is the cancel callback; counting its calls shows what back did to the
        // popup.
        ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, new UIConfirmPopup.Data("Leave?", "The capture stops.", null, () => cancelled++));
        RunFrames();

        ZalnoviaScreenBase popup = m_manager.GetPopup(PopupNames.ConfirmPopup);
        Assert.True(m_manager.IsPopupOpen(PopupNames.ConfirmPopup));
        // The popup's lowest canvas order is above the screen's highest, so the popup is what a
        // raycast at the centre hits first.
        Assert.True(popup.GetLowestSortingOrder() > footage.GetHighestSortingOrder());
        Assert.Same(footage, m_manager.CurrentScreen);

        // The device back key goes to the UI on top at the centre of the screen: the popup.
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RaycastAndBack);
        RunFrames();

        Assert.Equal(1, cancelled);
        Assert.False(m_manager.IsPopupOpen(PopupNames.ConfirmPopup));
        Assert.Same(footage, m_manager.CurrentScreen);
        Assert.True(footage.IsOpen);

        // With the popup gone, back takes the screen back to where it came from.
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RaycastAndBack);
        RunFrames();

        Assert.Same(intro, m_manager.CurrentScreen);
        Assert.True(intro.IsOpen);
        Assert.False(footage.IsOpen);
    }

    /// <summary>
    /// A fixed five frames gives the opening, closing and back steps in these tests time to finish.
    /// </summary>
    private static void RunFrames()
    {
        for (int i = 0; i < 5; i++)
        {
            EngineHost.RunFrame();
        }
    }

    /// <summary>
    /// A screen prefab: the screen with a full-screen canvas, its raycaster and a background image.
    /// </summary>
    private static T Prefab<T>(GameObject prefabs, string path, int sortingOrder) where T : ZalnoviaScreenBase
    {
        var prefab = new GameObject(typeof(T).Name);
        prefab.transform.SetParent(prefabs.transform, false);
        var rect = prefab.AddComponent<RectTransform>();
        rect.pivot = Vector2.zero;
        rect.sizeDelta = new Vector2(Screen.width, Screen.height);
        prefab.AddComponent<Canvas>().sortingOrder = sortingOrder;
        prefab.AddComponent<GraphicRaycaster>();
        prefab.AddComponent<Image>();
        Resources.Add(path, prefab);
        return prefab.AddComponent<T>();
    }

    /// <summary>
    /// Fills ScreenResource's private fields: the enum's name as its id, the Resources path, and
    /// the index the manager uses for it.
    /// </summary>
    private static ScreenResource Resource(Enum id, string path, int resourceIndex)
    {
        var resource = new ScreenResource();
        Host.FirstScene.Set(resource, "m_id", id.ToString());
        Host.FirstScene.Set(resource, "m_prefabPath", path);
        Host.FirstScene.Set(resource, "m_resourceIndex", resourceIndex);
        return resource;
    }
}
