/*
 * Updatable Spine constraint that also exposes an integer order value.
 */
namespace Spine {
    public interface IConstraint : IUpdatable
    {
        int Order { get; }
    }
}
