namespace Spine.Unity {
	/// <summary>
	/// This interface is implemented by components with a Skeleton instance.
	/// </summary>
	public interface ISkeletonComponent {
		/// <summary>Returns the SkeletonDataAsset that this component is using as data.</summary>
		SkeletonDataAsset SkeletonDataAsset { get; }

		/// <summary>Returns the Skeleton of this component.</summary>
		Skeleton Skeleton { get; }
	}
}
