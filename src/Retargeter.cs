/*
 * Pairs bones of the game rig with bones of the model by path from a BoneMap, keeping only pairs
 * found on both sides. Each Apply passes the rotation of every game bone, relative to its
 * reference pose, to the matching model bone. It places the first pair by its offset from the
 * reference position. With fit on, it scales the model and pins the hand and foot bones to the
 * game's positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PEAK2011xStandalone {
[Serializable]
public sealed class BoneMap { public BoneSpec[] bones; }
[Serializable]
public sealed class BoneSpec {
 public string modelPath,peakPath;
 public Quaternion modelRotation,peakRotation;
 public Vector3 modelPosition,peakPosition;
}
public sealed class Retargeter {
 /// <summary>
 /// This gives a model 15.03 percent larger when fit is on.
 /// </summary>
 const float FitScale=1.1503f;
 static readonly string[] Limbs={"/LeftHand","/RightHand","/LeftFoot","/RightFoot"};
 readonly Transform gameRoot,modelRoot;readonly Transform[] game,model;readonly BoneSpec[] specs;readonly int[] limbs;
 bool fit;
 public int Count{get{return specs.Length;}}
 /// <summary>
 /// The check fails as soon as either root or any paired bone has been destroyed, and the plugin
 /// detaches when that happens.
 /// </summary>
 public bool IsValid{get{ if(!gameRoot||!modelRoot)return false; for(int i=0;i<specs.Length;i++) if(!game[i]||!model[i])return false; return true; }}
 public static BoneMap ReadMap(){return GeneratedBoneMap.Create();}
 public Retargeter(Transform gameRoot,Transform modelRoot,BoneMap map) {
  this.gameRoot=gameRoot;this.modelRoot=modelRoot;
  var gameBones=new List<Transform>();var modelBones=new List<Transform>();var found=new List<BoneSpec>();var limbIndices=new List<int>();
  foreach(var spec in map.bones) {
   var gameBone=gameRoot.Find(spec.peakPath);var modelBone=modelRoot.Find(spec.modelPath);
   if(!gameBone||!modelBone) continue;
   // Limb indices point into the found arrays, and the check goes by the model path's suffix.
   if(Array.Exists(Limbs,spec.modelPath.EndsWith)) limbIndices.Add(found.Count);
   gameBones.Add(gameBone);modelBones.Add(modelBone);found.Add(spec);
  }
  if(found.Count==0) throw new InvalidOperationException("No 2011x bone found on both the PEAK rig and the model");
  game=gameBones.ToArray();model=modelBones.ToArray();specs=found.ToArray();limbs=limbIndices.ToArray();
 }
 public void SetFit(bool enabled){fit=enabled;}
 public void Apply(bool matchPositions) {
  modelRoot.localScale=Vector3.one*(fit?FitScale:1f);
  var toGame=Quaternion.Inverse(gameRoot.rotation);
  for(int i=0;i<specs.Length;i++) {
   var spec=specs[i];
   // The game bone's rotation relative to its root, with the reference rotation removed and the
   // model's reference applied, is set in the model root's space. For example, a game bone at
   // exactly peakRotation relative to its root gives modelRoot.rotation*modelRotation, which is
   // the model's own reference pose.
   model[i].rotation=modelRoot.rotation*(toGame*game[i].rotation)*Quaternion.Inverse(spec.peakRotation)*spec.modelRotation;
   // Only the first found pair is placed: if the game bone sits 0.1 units above its reference
   // point, the model bone sits 0.1 units above its own reference point.
   if(i==0) model[i].position=modelRoot.TransformPoint(spec.modelPosition)+game[i].position-gameRoot.TransformPoint(spec.peakPosition);
   if(matchPositions) model[i].position=game[i].position;
  }
  // The limbs are pinned after the rotation loop, so scaling cannot move the hands and feet away
  // from the game's anchors.
  if(fit) foreach(int i in limbs) model[i].position=game[i].position;
 }
}
}
