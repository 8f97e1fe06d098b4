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
 const float FitScale=1.1503f;
 static readonly string[] Limbs={"/LeftHand","/RightHand","/LeftFoot","/RightFoot"};
 readonly Transform gameRoot,modelRoot;readonly Transform[] game,model;readonly BoneSpec[] specs;readonly int[] limbs;
 bool fit;
 public int Count{get{return specs.Length;}}
 public bool IsValid{get{ if(!gameRoot||!modelRoot)return false; for(int i=0;i<specs.Length;i++) if(!game[i]||!model[i])return false; return true; }}
 public static BoneMap ReadMap(){return GeneratedBoneMap.Create();}
 public Retargeter(Transform gameRoot,Transform modelRoot,BoneMap map) {
  this.gameRoot=gameRoot;this.modelRoot=modelRoot;
  var g=new List<Transform>();var m=new List<Transform>();var s=new List<BoneSpec>();var l=new List<int>();
  foreach(var spec in map.bones) {
   var a=gameRoot.Find(spec.peakPath);var b=modelRoot.Find(spec.modelPath);
   if(!a||!b) continue;
   if(Array.Exists(Limbs,spec.modelPath.EndsWith)) l.Add(s.Count);
   g.Add(a);m.Add(b);s.Add(spec);
  }
  if(s.Count==0) throw new InvalidOperationException("No 2011x bone found on both the PEAK rig and the model");
  game=g.ToArray();model=m.ToArray();specs=s.ToArray();limbs=l.ToArray();
 }
 public void SetFit(bool enabled){fit=enabled;}
 public void Apply(bool matchPositions) {
  modelRoot.localScale=Vector3.one*(fit?FitScale:1f);
  var toGame=Quaternion.Inverse(gameRoot.rotation);
  for(int i=0;i<specs.Length;i++) {
   var s=specs[i];
   model[i].rotation=modelRoot.rotation*(toGame*game[i].rotation)*Quaternion.Inverse(s.peakRotation)*s.modelRotation;
   if(i==0) model[i].position=modelRoot.TransformPoint(s.modelPosition)+game[i].position-gameRoot.TransformPoint(s.peakPosition);
   if(matchPositions) model[i].position=game[i].position;
  }
  if(fit) foreach(int i in limbs) model[i].position=game[i].position;
 }
}
}
