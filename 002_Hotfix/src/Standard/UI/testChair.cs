/*
 * An interactive object whose enter, exit, do and undo handlers are empty. It registers through
 * the base Init, and its Update does nothing.
 */
using UnityEngine;

namespace Hotfix.Standard.UI
{
    public class testChair : BaseInteractiveObj
    {
        public override void OnPlayerTriggerEnter(Collider other) { }
        public override void OnPlayerTriggerExit(Collider other) { }
        public override void DoAction() { }
        public override void UnDoAction() { }

        public override void Update() { }
    }
}
