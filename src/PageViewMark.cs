/*
 * Keeps a set of toggles in step with a PageView. It switches on the toggle at the index reported
 * by OnPageChanged, and the first toggle at Start; toggleList needs one entry per page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


    public class PageViewMark : MonoBehaviour {

        public ToggleGroup toggleGroup;
        public PageView pageView;

        public List<Toggle> toggleList;

        private void OnScrollPageChanged(int currentPageIndex) {
            if (currentPageIndex >= 0) {
                toggleList[currentPageIndex].isOn = true;
            }
        }

        private void Start() {
            pageView.OnPageChanged.AddListener(OnScrollPageChanged);
            OnScrollPageChanged(0);
        }

    }
