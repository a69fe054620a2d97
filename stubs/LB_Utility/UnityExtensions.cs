// Replacement of the outside utility library LB_Utility for this project, written from its callers: engine type extensions.
using System;
using UnityEngine;

namespace LB_Utility.Unity.Extensions
{
    /// <summary>
    /// Extensions of engine types.
    /// </summary>
    public static class UnityExtensions
    {
        private const int c_iIgnoreRaycastLayer = 2;

        /// <summary>
        /// Finds the first transform with the name, depth first, the transform itself included;
        /// null when none.
        /// </summary>
        public static Transform tFindChildByName(this Transform _tParent, string _strName)
        {
            if (_tParent.name == _strName)
                return _tParent;

            for (int i = 0; i < _tParent.childCount; i++)
            {
                Transform tFound = _tParent.GetChild(i).tFindChildByName(_strName);
                if (tFound != null)
                    return tFound;
            }

            return null;
        }

        /// <summary>
        /// Clamps x and y each into its range.
        /// </summary>
        public static Vector2 ClampXY(this Vector2 _v2, float _fMinX, float _fMaxX, float _fMinY, float _fMaxY)
        {
            return new Vector2(Math.Clamp(_v2.x, _fMinX, _fMaxX), Math.Clamp(_v2.y, _fMinY, _fMaxY));
        }

        /// <summary>
        /// Disabling switches the colliders off and moves the object to the Ignore Raycast layer,
        /// keeping its old layer in r_iLayer; enabling switches them on and restores r_iLayer.
        /// Children are included unless _bSetLayerOnSelfOnly.
        /// </summary>
        public static void CustomEnableCollider(this GameObject _go, bool _bEnable, ref int r_iLayer, bool _bSetLayerOnSelfOnly = true)
        {
            Collider[] arColliders = _bSetLayerOnSelfOnly ? _go.GetComponents<Collider>() : _go.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < arColliders.Length; i++)
            {
                arColliders[i].enabled = _bEnable;
            }

            if (!_bEnable)
                r_iLayer = _go.layer;

            SetLayer(_go.transform, _bEnable ? r_iLayer : c_iIgnoreRaycastLayer, !_bSetLayerOnSelfOnly);
        }

        private static void SetLayer(Transform _t, int _iLayer, bool _bIncludeChildren)
        {
            _t.gameObject.layer = _iLayer;
            if (!_bIncludeChildren)
                return;

            for (int i = 0; i < _t.childCount; i++)
            {
                SetLayer(_t.GetChild(i), _iLayer, true);
            }
        }
    }
}
