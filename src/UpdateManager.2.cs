using UnityEngine;

public interface IBaseSchedulable
{
    
}

public interface IUpdateSchedulable : IBaseSchedulable
{
    void ScheduledUpdate();
}

public interface IFixedUpdateSchedulable : IBaseSchedulable
{
    void ScheduledFixedUpdate();
}
