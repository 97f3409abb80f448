// Stand-in for the Spine runtime types the game uses (skeleton, animation state, the Unity components), as data holders.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Skeleton
    {
        public bool FlipX { get; set; }
        public string SkinName { get; private set; }
        public float R = 1, G = 1, B = 1, A = 1;

        public void SetSkin(string skinName) => SkinName = skinName;
    }

    public class AnimationState
    {
        /// <summary>The animation set on each track and whether it loops.</summary>
        public readonly Dictionary<int, (string name, bool loop)> Tracks = new Dictionary<int, (string, bool)>();

        public void SetAnimation(int trackIndex, string animationName, bool loop) => Tracks[trackIndex] = (animationName, loop);
    }

    public class AtlasPage
    {
        public string name;
    }
}

namespace Spine.Unity
{
    public class SkeletonDataAsset
    {
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Skeleton skeleton, Color32 color)
        {
            skeleton.R = color.r / 255f;
            skeleton.G = color.g / 255f;
            skeleton.B = color.b / 255f;
            skeleton.A = color.a / 255f;
        }
    }

    // Each component makes its own Skeleton on first use (a copy made by Instantiate gets a new one).
    public class SkeletonGraphic : MonoBehaviour
    {
        [NonSerialized] private Skeleton _skeleton;
        [NonSerialized] private AnimationState _state;
        public Skeleton Skeleton => _skeleton ??= new Skeleton();
        public AnimationState AnimationState => _state ??= new AnimationState();
    }

    public class SkeletonAnimator : MonoBehaviour
    {
        [NonSerialized] private Skeleton _skeleton;
        public Skeleton skeleton => _skeleton ??= new Skeleton();
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        [NonSerialized] private Skeleton _skeleton;
        public Skeleton skeleton => _skeleton ??= new Skeleton();
    }
}
