/*
 * Holds only a list of product ids, set on the component.
 */
using System.Collections.Generic;
using UnityEngine;

public class IOSIAPService : MonoBehaviour
{
    public List<string> productIds;
}
