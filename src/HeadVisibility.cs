/*
 * Returns ShadowsOnly when the checked camera is the main camera and lies within 0.65 units of the
 * head; otherwise On.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace PEAK2011xStandalone {
public static class HeadVisibility {
 public static ShadowCastingMode ModeFor(Camera camera, Camera mainCamera, Transform head, bool hideNearCamera) {
  if (hideNearCamera && camera && mainCamera && camera == mainCamera && head && Vector3.Distance(camera.transform.position, head.position) < 0.65f) return ShadowCastingMode.ShadowsOnly;
  return ShadowCastingMode.On;
 }
}
}
