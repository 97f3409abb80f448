/*
 * Remembers the pool that handed out this object so Disable can return it there. An object without
 * a pool is destroyed instead.
 */
using UnityEngine;

public class GameObjectPoolElement : MonoBehaviour 
{
    private GameObjectPool _pool;

    public void Launch(GameObjectPool pool)
    {
        _pool = pool;
    }

    public void Disable()
    {
        gameObject.SetActive(false);

        if (_pool != null)
        {
            _pool.OnPoolElementDisabled(this);
            _pool = null;
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
