/*
 * Turns a model's first LowerJaw about its local X axis from its constructed rest pose, up to 24°:
 * amount 0.5 at scale 1 gives 12°.
 */
using UnityEngine;
namespace PEAK2011xStandalone {
public sealed class JawPose {
 const float MaxAngle=24f;
 readonly Transform jaw;readonly Quaternion rest;
 public JawPose(Transform model) {
  foreach(var t in model.GetComponentsInChildren<Transform>(true)) if(t.name=="LowerJaw"){jaw=t;rest=t.localRotation;break;}
 }
 public void Apply(float amount,float openingScale) {
  if(jaw) jaw.localRotation=rest*Quaternion.AngleAxis(Mathf.Clamp01(amount)*Mathf.Clamp01(openingScale)*MaxAngle,Vector3.right);
 }
}
}
