/*
 * Alert view exposing title and content Text fields for callers to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextAlertView : AlertViewBehaviour {
    public Text titleText;
    public Text contentText;
}
