/*
 * LoadingScene: the persistent Director object with the services that live for the whole run,
 * the shared art, and the loading screen that waits for a tap.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Builds the run-wide objects and the loading screen in one call. A parentless "Director" object
/// gets its own camera, a global canvas holding a full-screen, fully transparent black image, and a
/// Director component wired to all three. Manager components are added to the same object, and a
/// ResourceCarrier on it is filled with blank sprites, empty clips and a font, all looked up by
/// name. A second, separate canvas with the camera tagged as main holds the loading panel, whose
/// pointer down, up and click events go to the Loading component.
/// </summary>
public static class LoadingScene
{
    /// <summary>
    /// Each name becomes a fresh 4x4 blank sprite in the carrier.
    /// </summary>
    static readonly string[] kSprites = {
        "CloseLevel", "LevelIconBoss", "LevelIconNormal", "shop_dia01", "shop_dia02", "shop_dia03",
        "shop_dia04", "shop_dia05", "shop_dia06", "Props01", "Props02", "Props03",
    };
    /// <summary>
    /// Each name becomes an empty clip in the carrier, added in this order.
    /// </summary>
    static readonly string[] kAudioClips = {
        "购买道具", "购买体力", "买钻石", "boss_level", "发射出去泡泡，声音调小", "失败", "完成目标", "幽灵2",
        "成功", "泡泡相互撞击", "球撞墙",
    };

    public static void Build()
    {
        GameObject director = ViewKit.Node("Director");
        Camera camera = ViewKit.Camera("GlobalCamera", director.transform, false);
        // The fade and the dialogs are drawn above the scenes' canvases.
        Canvas canvas = ViewKit.Canvas("GlobalCanvas", director.transform, camera);
        canvas.sortingOrder = 1;
        Image blackFade = ViewKit.Picture("BlackFade", canvas.transform);
        ViewKit.Stretch(blackFade.rectTransform);
        // Alpha zero leaves the screen visible under the stretched image until its color is
        // changed.
        blackFade.color = new Color(0, 0, 0, 0);
        Director directorComponent = director.AddComponent<Director>();
        directorComponent.globalCamera = camera;
        directorComponent.globalCanvas = canvas;
        directorComponent.blackFade = blackFade;
        directorComponent.fadeTime = 0.3f;
        director.AddComponent<DynamicResourceManager>();
        director.AddComponent<UpdateManager>();
        ReplayManager replayManager = director.AddComponent<ReplayManager>();
        replayManager.mode = ReplayManager.Mode.Record;
        // The replay mode is set now, but Unity calls no Update-family methods on a disabled
        // component until something enables it.
        replayManager.enabled = false;
        director.AddComponent<ZYTools>();
        director.AddComponent<AndroidIABService>();
        director.AddComponent<BusinessManager>();
        director.AddComponent<Pay>();
        director.AddComponent<AudioSource>();
        ResourceCarrier carrier = director.AddComponent<ResourceCarrier>();
        foreach (string name in kSprites)
        {
            carrier.sprites.Add(ViewKit.Blank(name));
        }
        // Four sprites for each i from 0 to 9, named such as "NormalBubble0" to "NormalBubble9".
        // That is 40 sprites, which with the 12 from kSprites makes 52 added here.
        for (int i = 0; i < 10; ++i)
        {
            carrier.sprites.Add(ViewKit.Blank("LevelButtonTargetIcon" + i));
            carrier.sprites.Add(ViewKit.Blank("TargetIcon" + i));
            carrier.sprites.Add(ViewKit.Blank("NormalBubble" + i));
            carrier.sprites.Add(ViewKit.Blank("SpecialBubble" + i));
        }
        foreach (string name in kAudioClips)
        {
            carrier.audioClips.Add(ViewKit.Clip(name));
        }
        Font cnFont = new Font("CNFont");
        carrier.fonts.Add(cnFont);

        // This camera is tagged MainCamera, so Camera.main finds it. The canvas has no parent and
        // is kept apart from the Director's canvas.
        Canvas loadingCanvas = ViewKit.Canvas("LoadingCanvas", null, ViewKit.Camera("Main Camera", null, true));
        RectTransform screen = ViewKit.Panel("Loading", loadingCanvas.transform, typeof(NonDrawingGraphic));
        screen.GetComponent<NonDrawingGraphic>().raycastTarget = false;
        Loading loading = screen.gameObject.AddComponent<Loading>();
        loading.loadingText = ViewKit.Label("LoadingText", screen);
        loading.doingWhatText = ViewKit.Label("DoingWhatText", screen);
        TextLocalizer localizer = loading.doingWhatText.gameObject.AddComponent<TextLocalizer>();
        localizer.textFileName = "Cover";
        // The file name is set ahead, but the localizer stays off until something enables it.
        localizer.enabled = false;
        loading.versionText = ViewKit.Label("VersionText", screen);
        // OnPointer reuses the one EventTrigger on the panel, so these three calls add three
        // entries to it.
        ViewKit.OnPointer(screen.gameObject, EventTriggerType.PointerDown, (data) => loading.OnAnyWherePointerDown());
        ViewKit.OnPointer(screen.gameObject, EventTriggerType.PointerUp, (data) => loading.OnAnyWhereCancel());
        ViewKit.OnPointer(screen.gameObject, EventTriggerType.PointerClick, (data) => loading.OnAnyWhereClicked());
    }
}
