/*
 * On Start, uses the Text's current string as a key in textFileName and replaces it with the
 * translation, switching to the CNFont font on Chinese systems. That file must already be loaded,
 * or the key stays shown.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextLocalizer : MonoBehaviour {

    public string textFileName = TextManager.kDefaultTextFileName;

	// Use this for initialization
	void Start () {
        Text textComponent = GetComponent<Text>();
        textComponent.text = TextManager.GetLocalizedText(textComponent.text, textFileName);

        if(Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified)
        {
            textComponent.font = ResourceCarrier.GetFontByName("CNFont");
        }
	}
	
}
