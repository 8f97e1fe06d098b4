using System;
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
}
