/*
 * Puts a copy of a prefab under a customization dummy, poses it from the dummy through a
 * Retargeter and hides the dummy's own meshes. The constructor deactivates and removes any earlier
 * copy, builds the new one inactive, applies one pose, then shows it. Each Update call re-applies
 * the pose and hides any new dummy meshes. Dispose restores every recorded renderer flag and the
 * animator culling mode, then destroys the copy; a failed constructor also calls it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PEAK2011xStandalone {
public sealed class PassportPreview:IDisposable {
 const string Name="__2011x_PassportPreview";
 readonly Dictionary<Renderer,bool> hidden=new Dictionary<Renderer,bool>();
 public readonly PlayerCustomizationDummy Dummy;
 GameObject instance;
 Retargeter driver;
 JawPose jawPose;
 Animator animator;
 AnimatorCullingMode oldCulling;
 public bool IsValid { get { return Dummy && instance && driver!=null && driver.IsValid; } }
 public PassportPreview(PlayerCustomizationDummy dummy,GameObject prefab,BoneMap map) {
  Dummy=dummy;
  try {
   var older=dummy.transform.Find(Name);
   // Deactivated first because Destroy is deferred in play mode.
   if(older) { older.gameObject.SetActive(false); DestroyOwned(older.gameObject); }
   instance=UnityEngine.Object.Instantiate(prefab,dummy.transform,false);
   instance.name=Name;
   instance.SetActive(false);
   driver=new Retargeter(dummy.transform,instance.transform,map);
   jawPose=new JawPose(instance.transform);
   var source=dummy.refs?dummy.refs.mainRenderer:null;
   var layer=source?source.gameObject.layer:dummy.gameObject.layer;
   foreach(var transform in instance.GetComponentsInChildren<Transform>(true)) transform.gameObject.layer=layer;
   animator=dummy.anim;
   // Keeps the dummy animating while its renderers are forced off; the old mode is restored in
   // Dispose.
   if(animator){ oldCulling=animator.cullingMode; animator.cullingMode=AnimatorCullingMode.AlwaysAnimate; }
   driver.Apply(false);
   HideOriginal();
   instance.SetActive(true);
  } catch { Dispose(); throw; }
 }
 public void SetFit(bool enabled) { driver.SetFit(enabled); }
 public void SetMouth(float amount,float openingScale) { jawPose.Apply(amount,openingScale); }
 public void Update(bool matchPositions) { driver.Apply(matchPositions); HideOriginal(); }
 void HideOriginal() {
  foreach(var renderer in Dummy.GetComponentsInChildren<Renderer>(true)) {
   // The copy is itself under the dummy, so its renderers are skipped.
   if(renderer.transform.IsChildOf(instance.transform)) continue;
   if(renderer is SkinnedMeshRenderer || renderer is MeshRenderer) {
    // Only the first-seen flag is kept, so later passes don't record true.
    if(!hidden.ContainsKey(renderer)) hidden.Add(renderer,renderer.forceRenderingOff);
    renderer.forceRenderingOff=true;
   }
  }
 }
 public void Dispose() {
  // The null check skips renderers destroyed meanwhile.
  foreach(var pair in hidden) if(pair.Key) pair.Key.forceRenderingOff=pair.Value;
  hidden.Clear();
  if(animator) animator.cullingMode=oldCulling;
  animator=null;
  if(instance) { instance.SetActive(false); DestroyOwned(instance); }
  instance=null; driver=null;
 }
 /// <summary>
 /// DestroyImmediate covers edit mode.
 /// </summary>
 static void DestroyOwned(GameObject value) { if(Application.isPlaying) UnityEngine.Object.Destroy(value); else UnityEngine.Object.DestroyImmediate(value); }
}
}
