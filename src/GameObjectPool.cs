/*
 * Recycles clones of a template. LoadObjs fills an idle list with capacity inactive clones and
 * hides the template. GetElement hands out the front idle object, or a new clone. The element's
 * Disable returns it through OnPoolElementDisabled, which keeps it while fewer than capacity are
 * idle and destroys it otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool : MonoBehaviour 
{
    public int capacity = 10;
    public string poolName = string.Empty;
    public bool loadOnStart = true;
    public bool createNewWhenNotEnough = true;
    public GameObjectPoolElement template;
    public Transform objParent;

    private List<GameObject> pool;

    /// <summary>
    /// Counts idle objects only, not all objects created.
    /// </summary>
    public int count
    {
        get
        {
            return pool.Count;
        }
    }

    void Awake()
    {
        pool = new List<GameObject>();
    }

    void Start()
    {
        if(loadOnStart)
        {
            LoadObjs();
        }
    }

    public bool isLoaded
    {
        get;
        private set;
    }

    public void LoadObjs()
    {
        isLoaded = true;

        pool.Clear();

        for(int i = 0; i < capacity; i++)
        {
            // Clones go under objParent, or beside the template when objParent is null.
            GameObject obj = Instantiate(template.gameObject, objParent == null ? template.transform.parent : objParent);
            obj.SetActive(false);
            pool.Add(obj);
        }

        template.gameObject.SetActive(false);
    }

    public GameObject GetObj()
    {
        GameObjectPoolElement element = GetElement();

        if(element == null)
        {
            return null;
        }

        return element.gameObject;
    }

    public GameObjectPoolElement GetElement()
    {
        GameObject obj = null;
        // When the list is empty, a new clone is made if allowed; otherwise null is returned. Idle
        // objects are handed out still inactive, so activating them is up to the caller.
        if (pool.Count == 0)
        {
            if (createNewWhenNotEnough)
            {
                obj = Instantiate(template.gameObject, objParent == null ? template.transform.parent : objParent);
            }
            else
            {
                return null;
            }
        }
        else
        {
            obj = pool[0];
            pool.RemoveAt(0);
        }

        GameObjectPoolElement element = obj.GetComponent<GameObjectPoolElement>();
        element.Launch(this);

        return element;
    }

    public void OnPoolElementDisabled(GameObjectPoolElement element)
    {
        if (pool.Count < capacity)
        {    
            pool.Add(element.gameObject);
        }
        else
        {
            Destroy(element.gameObject);
        }
    }

    void OnDestroy()
    {
        // Only idle objects are destroyed; ones handed out stay in the scene.
        foreach(GameObject obj in pool)
        {
            Destroy(obj);
        }
    }
}
