/*
 * Lifts the "TakeAll" element's canvas above other interface layers. Start removes the component
 * and stops unless its parent is named "TakeAll"; otherwise it makes sure a Canvas and a
 * GraphicRaycaster exist on the same object. On the first Update where that canvas is active and
 * enabled, override sorting is turned on with order 1, and the component removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZIM
{
    internal class TakeAllHintFixer : MonoBehaviour
    {
        private Canvas canvas;
        private GraphicRaycaster graphicRaycaster;

        private bool fixedCanvas;

        protected void Start()
        {
            if (transform.parent.name != "TakeAll")
            {
                Destroy(this);
                return;
            }

            fixedCanvas = false;
            canvas = gameObject.GetComponent<Canvas>();
            graphicRaycaster = gameObject.GetComponent<GraphicRaycaster>();
            if (!canvas)
            {
                canvas = gameObject.AddComponent<Canvas>();
            }

            // A nested canvas with override sorting needs its own raycaster, or its buttons stop
            // receiving clicks.
            if (!graphicRaycaster)
            {
                graphicRaycaster = gameObject.AddComponent<GraphicRaycaster>();
            }
        }

        protected void Update()
        {
            if (!fixedCanvas && canvas && canvas.isActiveAndEnabled)
            {
                canvas.overrideSorting = true;
                canvas.sortingOrder = 1;
                fixedCanvas = true;
                Destroy(this);
            }
        }
    }
}
