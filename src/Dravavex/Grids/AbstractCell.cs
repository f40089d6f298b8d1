/*
 * Base for grid cells: Initialize adds a trigger box collider of the given size and center, with
 * unit size at zero center by default, and the enter and exit hooks do nothing until overridden.
 */
using UnityEngine;

namespace Dravavex.Grids
{
    [System.Serializable]
    public class AbstractCell : MonoBehaviour
    {
        public BoxCollider boxcollider;
        public void Initialize()
        {
            Initialize(Vector3.one, Vector3.zero);
        }
        public void Initialize(Vector3 size, Vector3 center)
        {
            // Each call adds another collider, and GetCollider stays null until the first call.
            boxcollider = gameObject.AddComponent<BoxCollider>();
            boxcollider.isTrigger = true;
            boxcollider.size = size;
            boxcollider.center = center;
        }
        public virtual void OnCellEnter()
        {
        }
        public virtual void OnCellExit()
        {
        }

        public BoxCollider GetCollider()
        {
            return boxcollider;
        }
    }
}
