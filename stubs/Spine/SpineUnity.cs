// Stand-in for Spine's Unity components (namespace Spine.Unity): they hold a Skeleton and the animation asked for; nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
    public partial class SkeletonRenderer : MonoBehaviour
    {
        public Skeleton skeleton = new Skeleton();
    }

    public partial class SkeletonAnimation : SkeletonRenderer
    {
        public bool loop;
        public string AnimationName { get; set; }
    }

    public partial class SkeletonAnimator : SkeletonRenderer
    {
    }
}
