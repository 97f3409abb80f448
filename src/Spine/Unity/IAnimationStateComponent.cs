namespace Spine.Unity {
	/// <summary>
	/// This interface is implemented by components with an internal AnimationState and the accompanying methods.
	/// </summary>
	public interface IAnimationStateComponent {
		AnimationState AnimationState { get; }
	}
}
