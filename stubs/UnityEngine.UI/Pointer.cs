// Stand-in for Unity's EventSystem input routing: the headless player's pointer (down, drag, up, click) sent to UI handlers.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Headless
{
    // One pointer. Each event goes, as in Unity, to the first object on the target or its parents
    // with an active and enabled component handling it, and to every such component there.
    public static class Pointer
    {
        static PointerEventData press;   // between Down and Up
        static Vector2 last;
        static GameObject hovered;

        // False for an object not active in the hierarchy, whose Graphic is disabled or not a raycast target, or that is covered.
        public static bool Hittable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var g = go.GetComponent<Graphic>();
            return (g == null || (g.enabled && g.raycastTarget)) && !Covered(go);
        }

        // Covered by an active raycast target outside its own subtree, drawn above it and overlapping it. The views
        // lay out nothing finer than full-screen covers (buttons keep their default rects), so a cover must be as
        // large as the screen; a rect is in canvas pixels before scale, so a dialog popping in from small covers at once.
        static bool Covered(GameObject go)
        {
            List<int> order = null;
            foreach (var g in Object.FindObjectsOfType<Graphic>())
            {
                Rect r = g.rectTransform.rect;
                if (!g.enabled || !g.raycastTarget || r.width < Screen.width || r.height < Screen.height || Within(g.transform, go.transform)) continue;
                if (Above(DrawOrder(g.transform), order ?? (order = DrawOrder(go.transform)))) return true;
            }
            return false;
        }

        static bool Within(Transform t, Transform root)
        {
            for (; t != null; t = t.parent) if (t == root) return true;
            return false;
        }

        // As Unity sorts hits: by the sorting order of the outermost canvas (0 outside any), then an object outside any
        // canvas (a sprite, nearer the camera than the canvases' plane) above one inside, then the roots in the order
        // they were made (a scene loaded later on top), then the hierarchy (a parent before its children, a sibling
        // before later ones).
        static List<int> DrawOrder(Transform t)
        {
            var order = new List<int>();
            Canvas canvas = null;
            for (; t.parent != null; t = t.parent)
            {
                order.Insert(0, t.parent.children.IndexOf(t));
                canvas = t.GetComponent<Canvas>() ?? canvas;
            }
            canvas = t.GetComponent<Canvas>() ?? canvas;
            order.Insert(0, Engine.live.IndexOf(t.gameObject));
            order.Insert(0, canvas != null ? 0 : 1);
            order.Insert(0, canvas != null ? canvas.sortingOrder : 0);
            return order;
        }

        static bool Above(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++) if (a[i] != b[i]) return a[i] > b[i];
            return a.Count > b.Count;
        }

        public static bool Click(GameObject go)
        {
            if (!Hittable(go)) return false;
            // A mouse reaches the object (enter, button up) before it presses.
            var e = new PointerEventData();
            Move(e, go, last);
            bool entered = Hover(go, e);
            bool down = Down(go, last);
            return Up(go, last) || down || entered;
        }

        public static bool Down(GameObject go, Vector2 screenPos)
        {
            if (!Hittable(go)) return false;
            var e = press = new PointerEventData { pressPosition = screenPos };
            Move(e, go, screenPos);
            bool any = Hover(go, e);
            GameObject pressed = Handler<IPointerDownHandler>(go);
            Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(e));
            e.pointerPress = pressed ?? Handler<IPointerClickHandler>(go);
            e.pointerDrag = Handler<IDragHandler>(go);
            return any || e.pointerPress != null || e.pointerDrag != null;
        }

        public static bool Drag(GameObject go, Vector2 screenPos)
        {
            bool hit = Hittable(go);
            var e = press ?? new PointerEventData();
            Move(e, hit ? go : null, screenPos);
            bool any = hit && Hover(go, e);
            if (press != null && e.pointerDrag != null)
            {
                if (!e.dragging)
                {
                    e.dragging = true;
                    Execute<IBeginDragHandler>(e.pointerDrag, h => h.OnBeginDrag(e));
                    // A drag taken by another object than the pressed one cancels the press.
                    if (e.pointerPress != e.pointerDrag)
                    {
                        Execute<IPointerUpHandler>(e.pointerPress, h => h.OnPointerUp(e));
                        e.pointerPress = null;
                    }
                }
                any |= Execute<IDragHandler>(e.pointerDrag, h => h.OnDrag(e));
            }
            return hit && any;
        }

        public static bool Up(GameObject go, Vector2 screenPos)
        {
            bool hit = Hittable(go);
            var e = press ?? new PointerEventData();
            press = null;
            Move(e, hit ? go : null, screenPos);
            bool any = hit && Hover(go, e);
            any |= Execute<IPointerUpHandler>(e.pointerPress, h => h.OnPointerUp(e));
            if (hit && e.pointerPress != null && e.pointerPress == Handler<IPointerClickHandler>(go))
                any |= Execute<IPointerClickHandler>(e.pointerPress, h => h.OnPointerClick(e));
            if (e.dragging) any |= Execute<IEndDragHandler>(e.pointerDrag, h => h.OnEndDrag(e));
            e.dragging = false;
            e.pointerPress = e.pointerDrag = null;
            return hit && any;
        }

        // Input follows the pointer: button 0 is held from Down to Up.
        static void Move(PointerEventData e, GameObject go, Vector2 pos)
        {
            Input.SetPointer(pos, press != null);
            e.delta = pos - last;
            e.position = last = pos;
            if (go != null) e.enterEventCamera = CameraOf(go);
        }

        // The camera of the nearest canvas above the object that has one, else the main camera.
        static Camera CameraOf(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.worldCamera != null) return c.worldCamera;
            }
            return Camera.main;
        }

        // Exit for the objects left, enter for the objects entered, up to their common parent.
        static bool Hover(GameObject go, PointerEventData e)
        {
            if (go == hovered) return false;
            var entered = new List<GameObject>();
            for (var t = go.transform; t != null; t = t.parent) entered.Add(t.gameObject);
            if (hovered != null)
                for (var t = hovered.transform; t != null && !entered.Contains(t.gameObject); t = t.parent)
                    Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(e));
            var left = new List<GameObject>();
            if (hovered != null)
                for (var t = hovered.transform; t != null; t = t.parent) left.Add(t.gameObject);
            hovered = e.pointerEnter = go;
            bool any = false;
            foreach (var o in entered)
            {
                if (left.Contains(o)) break;
                any |= Execute<IPointerEnterHandler>(o, h => h.OnPointerEnter(e));
            }
            return any;
        }

        static bool Live(Component c) { return !(c is Behaviour b) || b.isActiveAndEnabled; }

        static GameObject Handler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Component>())
                    if (c is T && Live(c)) return t.gameObject;
            return null;
        }

        // Like Unity's ExecuteEvents: an exception in one handler is logged and the others still run.
        static bool Execute<T>(GameObject go, Action<T> send) where T : class, IEventSystemHandler
        {
            if (go == null) return false;
            var list = new List<T>();
            foreach (var c in go.GetComponents<Component>())
                if (c is T h && Live(c)) list.Add(h);
            foreach (var h in list)
            {
                try { send(h); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            return list.Count > 0;
        }
    }
}
