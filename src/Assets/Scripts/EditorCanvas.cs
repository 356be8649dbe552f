/*
 * Moves this object's children under the GUI canvas once the GUI system exists, after which this
 * object is switched off. The coroutine polls each frame until Systems.Gui is set, deletes any
 * child named GuiCamera or EventSystem, and reparents the rest.
 */
using UnityEngine;
using System.Collections;

public class EditorCanvas : MonoBehaviour {
    private IEnumerator Start() {
        while( Systems.Gui == null ) {
            yield return null;
        }

        var canvasTransform = Systems.Gui.GetCanvas().transform;
        // Walks backwards because each reparent removes a child from this transform. Putting each
        // child first among the canvas's children keeps their original relative order.
        for( var i = transform.childCount - 1; i >= 0; --i ) {

            var childTransform = transform.GetChild( i );
            if( childTransform == null ) {
                continue;
            }

            if( childTransform.name == "GuiCamera" || childTransform.name == "EventSystem" ) {
                DestroyImmediate( childTransform.gameObject );
                continue;
            }

            childTransform.SetParent( canvasTransform, false );
            childTransform.SetAsFirstSibling();
        }

        gameObject.SetActive( false );
    }
}
