/*
 * Signature for bone-update events, which receive the animated component that raised them.
 */
namespace Spine.Unity {
	public delegate void UpdateBonesDelegate (ISkeletonAnimation animated);
}
