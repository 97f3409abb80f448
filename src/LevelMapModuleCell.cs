using UnityEngine;

/// <summary>
/// Collection view cell that holds one map module prefab, chosen by moduleIndex.
/// </summary>
public class LevelMapModuleCell : MonoBehaviour
{
    public int moduleIndex;

    public LevelMapModule module
    {
        get;
        private set;
    }

    /// <summary>
    /// The module is destroyed when the cell is disabled so recycled cells don't keep stale
    /// modules.
    /// </summary>
    void OnDisable()
    {
        if (module == null)
        {
            return;
        }
        Destroy(module.gameObject);
    }

    public void Refresh()
    {
        if (module != null)
        {
            // Any earlier module is destroyed before the prefab for the new index is created.
            Destroy(module.gameObject);
        }

        var prefab = DynamicResourceManager.GetPrefab("LevelMapModule" + moduleIndex);
        GameObject moduleObj = GameObject.Instantiate(prefab, this.transform);
        moduleObj.transform.localScale = Vector3.one;
        moduleObj.transform.localPosition = Vector3.zero;
        module = moduleObj.GetComponent<LevelMapModule>();
        module.Refresh();
    }
}
