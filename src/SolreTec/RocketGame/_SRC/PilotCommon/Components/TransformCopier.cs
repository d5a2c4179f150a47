/*
 * Makes this object follow a target every frame, copying the target's world position and its local
 * scale capped per axis by _maxScale.
 */
using UnityEngine;

namespace SolreTec.RocketGame._SRC.PilotCommon.Components
{
	public class TransformCopier : MonoBehaviour
	{
        [SerializeField]
        private Transform _target;
        private Transform _transform;
        [SerializeField]
        private Vector3 _maxScale = new Vector3(1f, 1f, 1f);

        public void Start()
        {
            _transform = transform;
        }

		// Update is called once per frame
		void Update ()
        {
            _transform.position = _target.position;
            // Vector3.Min works per axis, so a target scale of (3, 0.5, 1) with the default cap
            // gives (1, 0.5, 1).
            _transform.localScale = Vector3.Min(_target.localScale, _maxScale);
        }

	    

	}
}
