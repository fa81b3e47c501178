// Replacement of the GUI/sprite plug-in's button (namespace UIES, as DefaultPageController's using
// says), written from its callers: a quad of width x height with a renderer and a box collider; a tap
// on an enabled, visible button sends the message it names to the object it names (its own object
// when none is named).
using UnityEngine;

namespace UIES
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(BoxCollider))]
    public class UIButton : MonoBehaviour
    {
        public float width = 64f;
        public float height = 64f;
        public bool controlIsEnabled = true;
        public GameObject messageTarget;
        public string messageMethod = string.Empty;

        void Awake()
        {
            Mesh quad = new Mesh();
            quad.vertices = new Vector3[]
            {
                new Vector3(-width / 2f, height / 2f, 0f), new Vector3(width / 2f, height / 2f, 0f),
                new Vector3(-width / 2f, -height / 2f, 0f), new Vector3(width / 2f, -height / 2f, 0f)
            };
            quad.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
            GetComponent<MeshFilter>().sharedMesh = quad;
            GetComponent<BoxCollider>().size = new Vector3(width, height, 1f);
        }

        void Update()
        {
            Vector3 point;
            if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) point = Input.GetTouch(0).position;
            else if (Input.GetMouseButtonDown(0)) point = Input.mousePosition;
            else return;

            Camera cam = Camera.main;
            RaycastHit hit;
            if (!controlIsEnabled || !GetComponent<Renderer>().enabled || cam == null) return;
            if (!Physics.Raycast(cam.ScreenPointToRay(point), out hit) || hit.collider.gameObject != gameObject) return;

            GameObject target = messageTarget != null ? messageTarget : gameObject;
            target.SendMessage(messageMethod, SendMessageOptions.RequireReceiver);
        }
    }
}
