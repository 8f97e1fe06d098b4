/*
 * Switches a character model between first-person rendering, where body and head only cast
 * shadows, and normal rendering. The constructor finds the three renderers once and throws if any
 * is missing, SetFirstPerson toggles them, and Dispose restores normal rendering.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace PEAK2011xStandalone
{
    public sealed class FirstPersonParts : IDisposable
    {
        private readonly SkinnedMeshRenderer body;
        private readonly SkinnedMeshRenderer head;
        private readonly SkinnedMeshRenderer extremities;

        public FirstPersonParts(GameObject model)
        {
            var headNode = model.transform.Find("2011x_Head");
            var extremityNode = model.transform.Find("__2011x_HandsAndFeet");
            if (headNode) head = headNode.GetComponent<SkinnedMeshRenderer>();
            if (extremityNode) extremities = extremityNode.GetComponent<SkinnedMeshRenderer>();
            foreach (var renderer in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // The body is the first skinned renderer under the model, inactive ones included,
                // that is neither the head nor the hands-and-feet renderer.
                if (renderer != head && renderer != extremities) { body = renderer; break; }
            }
            if (!body || !head || !extremities)
                throw new InvalidOperationException("Use the 0.2.3 AssetBundle: prebuilt body, head and hands/feet renderers required");
        }

        public void SetFirstPerson(bool active)
        {
            if (body) body.shadowCastingMode = active ? ShadowCastingMode.ShadowsOnly : ShadowCastingMode.On;
            if (head) head.shadowCastingMode = active ? ShadowCastingMode.ShadowsOnly : ShadowCastingMode.On;
            // Hands and feet are fully rendered in both modes.
            if (extremities) extremities.shadowCastingMode = ShadowCastingMode.On;
        }

        public void Dispose() { SetFirstPerson(false); }
    }
}
