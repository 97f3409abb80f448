/*
 * Snaps a horizontal ScrollRect to discrete pages. ResetPages sizes every page to the viewport and
 * records each page's normalized scroll position. OnEndDrag chooses the target page, reports a
 * change through SetPageIndex and OnPageChanged, and stores the target position. Update then eases
 * the scroll toward that target whenever no drag is in progress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class PageView : MonoBehaviour, IBeginDragHandler, IEndDragHandler {

    [Serializable]
    public class OnPageChangedEvent : UnityEvent<int> {}

    public ScrollRect rect;
    float delay = 0.1f;

    int currentPageIndex;
    List<float> posList = new List<float>();
    public float smooting = 4;
    float targethorizontal;
    bool isDrag = false;
    private float startime;
    public List<GameObject> pageList;

    public OnPageChangedEvent OnPageChanged;

    private void ResetPages() {
        posList.Clear();
        for (int i = 0; i < pageList.Count; i++) {
            GameObject page = pageList[i];
            LayoutElement layout = page.GetComponent<LayoutElement>();
            layout.preferredWidth = rect.viewport.rect.width;
            layout.preferredHeight = rect.viewport.rect.height;
            // Spreads the pages evenly over 0..1; with 3 pages they sit at 0, 0.5 and 1.
            float pos = (float)i / (pageList.Count-1);
            posList.Add(pos);
        }
    }

    private void SetPageIndex(int index) {
        if (index != currentPageIndex) {
            currentPageIndex = index;
            if (OnPageChanged != null) {
                OnPageChanged.Invoke(currentPageIndex);
            }
        }
      
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDrag =true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        float pos = rect.horizontalNormalizedPosition;
        int index = currentPageIndex;
        float posCurrent = posList[currentPageIndex];
        // A drag moves at most one page, however far it went, and only when it passed 0.1 beyond
        // the current page's position; the first and last pages are never crossed.
        if (pos > posCurrent + 0.1 && index < pageList.Count -1) {
            index += 1;
        }
        else if (pos < posCurrent - 0.1 && index >= 1) {
            index -= 1;
        }
        SetPageIndex(index);
        targethorizontal = posList[index];
        isDrag = false;
    }

	void Start () {
	    startime  =  Time.time;
        ResetPages();
	}

    // Update is called once per frame
    void Update() {

        // Easing is held off for the first 0.1 seconds after Start.
        if (Time.time < startime + delay)
        {
            return;
        }
        if (!isDrag && posList.Count > 0) {
            // Each frame closes a Time.deltaTime * smooting share of the remaining gap; with
            // smooting 4 at 60 fps that is about 6.7% per frame.
            rect.horizontalNormalizedPosition = Mathf.Lerp(rect.horizontalNormalizedPosition, targethorizontal, Time.deltaTime * smooting);
        }
    }
}
