/*
 * Bobs the object up and down around its local position with iTween while enabled, and puts it
 * back when disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RandomFloat : MonoBehaviour 
{
    public float time;
    public float offset;
    public float delay;

    private Vector3 _initPos;
    private Coroutine _floatCoroutine;

    /// <summary>
    /// After waiting delay once, repeats a 4 × time cycle: up to +offset over time, down to −offset
    /// over 2 × time, then back over time. With time 1 and offset 0.2, the object is 0.2 above
    /// after 1 s and 0.2 below after 3 s.
    /// </summary>
    private IEnumerator Float()
    {
        yield return new WaitForSeconds(delay);

        while (true)
        {
            iTween.MoveTo(gameObject, iTween.Hash(
                "position", _initPos + Vector3.up * offset,
                "time", time,
                "easetype",iTween.EaseType.easeOutSine,
                "islocal", true));
            yield return new WaitForSeconds(time);
            iTween.MoveTo(gameObject, iTween.Hash(
                "position", _initPos + Vector3.up * -offset,
                "time", time * 2,
                "easetype", iTween.EaseType.easeInOutSine,
                "islocal",true));
            yield return new WaitForSeconds(time * 2);
            iTween.MoveTo(gameObject, iTween.Hash(
                "position", _initPos,
                "time", time,
                "easetype",iTween.EaseType.easeInSine,
                "islocal", true));
            yield return new WaitForSeconds(time);
        }
    }

    void OnEnable()
    {
        // The base is taken at each enable and restored at disable, so repeated enables do not
        // shift the centre.
        _initPos = transform.localPosition;
        _floatCoroutine = StartCoroutine(Float());
    }

    void OnDisable()
    {
        if (_floatCoroutine != null)
        {
            StopCoroutine(_floatCoroutine);
            _floatCoroutine = null;
        }
        iTween.Stop(gameObject);
        transform.localPosition = _initPos;
    }
}
