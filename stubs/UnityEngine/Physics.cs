// Stand-in for the Unity engine: colliders, rigidbodies and physics queries over collider bounds.
using System;

namespace UnityEngine
{
    public class Collider : Component { }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { }
    public class CapsuleCollider : Collider { }
    public class MeshCollider : Collider { }
    public class CharacterController : Collider { }
    public class Rigidbody : Component { }
    public struct Bounds { }
    public struct Ray { }
    public struct RaycastHit { }
    public struct LayerMask { }
    public static class Physics { }
}
