/*
 * Shows or hides its object once, on Awake. It is active as activeWhenLocal says when the system
 * language is in localLanguages, and the opposite otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectLocalizer : MonoBehaviour {

    public List<SystemLanguage> localLanguages;
    public bool activeWhenLocal = true;

	// Use this for initialization
	void Awake () {
        if(localLanguages.Contains( Application.systemLanguage)){
            gameObject.SetActive(activeWhenLocal);
        }else{
            gameObject.SetActive(!activeWhenLocal);
        }
	}
	
}
