/*
 * The SDK demo scenes (UmengDemo, AnalyticsEntry, ZYSDKExample) and the example scene of the
 * library components that no game view uses (PageView with PageViewMark, VirtualJoystick).
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Headless;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// Registers four scenes with the engine and builds two of them in code. Each of the two SDK demo
/// scenes is one node carrying its entry component. BuildSdkExample puts a ZYSDKExample on a
/// canvas, gives it a ZYTools node, key strings and an output label, then makes one button for each
/// click handler. BuildComponentsExample lays out a three-page horizontal PageView with a matching
/// row of mark toggles, then a joystick area whose axes AxesReadout prints every frame.
/// </summary>
public static class DemoScenes
{
    public static void Register()
    {
        Engine.RegisterScene("UmengDemo", () => ViewKit.Node("Entry", null, typeof(Entry)));
        Engine.RegisterScene("AnalyticsEntry", () => ViewKit.Node("AnalyticsEntry", null, typeof(AnalyticsEntry)));
        Engine.RegisterScene("ZYSDKExample", BuildSdkExample);
        Engine.RegisterScene("ComponentsExample", BuildComponentsExample);
    }

    static void BuildSdkExample()
    {
        Camera camera = ViewKit.Camera("Camera", null, true);
        Canvas canvas = ViewKit.Canvas("Canvas", null, camera);
        ZYSDKExample example = canvas.gameObject.AddComponent<ZYSDKExample>();
        example.zyTools = ViewKit.Add<ZYTools>("ZYTools", null);
        example.zyKey = "YOUR_ZY_KEY";
        example.appId = "YOUR_APP_ID";
        example.outputText = ViewKit.Label("OutputText", canvas.transform);
        // Buttons are created in this array's order, so their order under the canvas follows it.
        UnityAction[] actions = {
            example.OnZYSDKShowBigPicButtonClicked, example.OnZYSDKShowTriangleAdButtonClicked,
            example.OnZYSDKHideTriangleAdButtonClicked, example.OnZYSDKShowCircleAdButtonClicked,
            example.OnZYSDKHideCircleAdButtonClicked, example.OnZYSDKReviewPortButtonClicked,
            example.OnZYSDKRateButtonClicked, example.OnZYSDKCheckSecondReviewButtonClicked,
        };
        foreach (UnityAction action in actions)
        {
            // Each button's name and caption come from its handler's method name:
            // OnZYSDKShowBigPicButtonClicked loses OnZYSDK and then Clicked, and becomes
            // ShowBigPicButton.
            string name = action.Method.Name.Replace("OnZYSDK", "").Replace("Clicked", "");
            ViewKit.Button(name, canvas.transform, action, name);
        }
    }

    static void BuildComponentsExample()
    {
        Camera camera = ViewKit.Camera("Camera", null, true);
        Canvas canvas = ViewKit.Canvas("Canvas", null, camera);

        RectTransform pages = ViewKit.Panel("PageView", canvas.transform, typeof(ScrollRect), typeof(PageView));
        pages.sizeDelta = new Vector2(-120, -800);
        ScrollRect scroll = pages.GetComponent<ScrollRect>();
        scroll.viewport = ViewKit.Panel("Viewport", pages);
        scroll.content = ViewKit.Panel("Content", scroll.viewport);
        scroll.vertical = false;
        PageView pageView = pages.GetComponent<PageView>();
        // The PageView is pointed at the ScrollRect on its own object; its pageList and the mark's
        // toggleList are then filled in step, one entry per page, by the loop below.
        pageView.rect = scroll;
        PageViewMark mark = ViewKit.Add<PageViewMark>("PageMarks", canvas.transform);
        mark.pageView = pageView;
        // Every mark toggle joins this group, so turning one mark on turns the others off.
        mark.toggleGroup = mark.gameObject.AddComponent<ToggleGroup>();
        for (int i = 0; i < 3; ++i)
        {
            RectTransform page = ViewKit.Panel("Page" + (i + 1), scroll.content, typeof(LayoutElement));
            page.anchorMax = new Vector2(0, 1);
            page.sizeDelta = new Vector2(600, 0);
            // With anchorMax.x at 0 the width is the whole 600 of sizeDelta.x, and with a centred
            // pivot the x positions 300, 900 and 1500 set pages 1 to 3 edge to edge from 0 to
            // 1800.
            page.anchoredPosition = new Vector2(300 + 600 * i, 0);
            ViewKit.Label("Text", page, "Page " + (i + 1));
            pageView.pageList.Add(page.gameObject);
            Toggle toggle = ViewKit.Toggle("Mark" + (i + 1), mark.transform, null, false);
            toggle.group = mark.toggleGroup;
            mark.toggleList.Add(toggle);
        }
        scroll.content.anchorMax = new Vector2(0, 1);
        // The content is 3 × 600 = 1800 wide, one page width per page; at x 900, half its width, a
        // centred pivot puts its left edge on the viewport's left edge.
        scroll.content.sizeDelta = new Vector2(1800, 0);
        scroll.content.anchoredPosition = new Vector2(900, 0);

        // The Image gives the joystick area a graphic that UI raycasts can hit across its whole
        // rectangle.
        RectTransform area = ViewKit.Panel("Joystick", canvas.transform, typeof(Image));
        area.anchorMax = new Vector2(1, 0.4f);
        RectTransform panel = ViewKit.Picture("JoystickPanel", area, "JoystickPanel").rectTransform;
        panel.sizeDelta = new Vector2(200, 200);
        RectTransform handle = ViewKit.Picture("JoystickHandle", panel, "JoystickHandle").rectTransform;
        handle.sizeDelta = new Vector2(80, 80);
        VirtualJoystick joystick = area.gameObject.AddComponent<VirtualJoystick>();
        joystick.joystickPanel = panel;
        joystick.joystickHandle = handle;
        joystick.canvas = canvas;
        // AxesReadout looks up the Text on its own object every frame, so it is added to the
        // label's object.
        ViewKit.Label("AxesText", canvas.transform).gameObject.AddComponent<AxesReadout>();
    }

    /// <summary>Shows the joystick's virtual axes.</summary>
    class AxesReadout : MonoBehaviour
    {
        void Update()
        {
            // Both axes are read again each frame and shown to two decimals, so -0.5 prints as
            // -0.50.
            GetComponent<Text>().text = string.Format("Horizontal {0:0.00} Vertical {1:0.00}",
                CrossPlatformInputManager.GetAxis("Horizontal"), CrossPlatformInputManager.GetAxis("Vertical"));
        }
    }
}
