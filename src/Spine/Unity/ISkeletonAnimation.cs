/*
 * Contract for animated skeleton components: three bone-update events, a LateUpdate entry point,
 * and the skeleton.
 */
namespace Spine.Unity {
	public interface ISkeletonAnimation {
		event Spine.Unity.UpdateBonesDelegate UpdateLocal;
		event Spine.Unity.UpdateBonesDelegate UpdateWorld;
		event Spine.Unity.UpdateBonesDelegate UpdateComplete;
		void LateUpdate ();

		Skeleton Skeleton { get; }
	}
}
