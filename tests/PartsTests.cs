/*
 * Tests the retargeting parts on their own, outside the plug-in. Each test builds a fresh
 * PeakScene with no saved BepInEx settings and places the 2011x model from its asset bundle under
 * the character. It then drives Retargeter, VoiceMouth or JawPose directly. Peak and Bone take
 * paths relative to PEAK's hip and to the model's torso, which keeps the assertions short.
 */
using System;
using System.IO;
using PEAK2011xStandalone;
using UnityEngine;
using Xunit;
public class PartsTests {
 /// <summary>
 /// The bone map is read once for each test instance. The torso check relies on its first bone
 /// being the model's torso.
 /// </summary>
 readonly PeakScene scene;readonly Transform model;readonly BoneMap map=Retargeter.ReadMap();
 /// <summary>
 /// Deleting the BepInEx folder first keeps settings left by other tests out of this scene.
 /// Instantiating with worldPositionStays false keeps the prefab's local placement under the
 /// character. Unload(false) then frees the bundle but leaves the instantiated model in place.
 /// </summary>
 public PartsTests() {
  if(Directory.Exists("BepInEx")) Directory.Delete("BepInEx",true);
  scene=new PeakScene();
  var bundle=AssetBundle.LoadFromFile(Path.Combine(AppContext.BaseDirectory,"2011x_local"));
  model=UnityEngine.Object.Instantiate(bundle.LoadAsset<GameObject>("assets/2011x/standalone/2011x_local.prefab"),scene.Character.transform,false).transform;
  bundle.Unload(false);
 }
 Transform Peak(string path){return scene.Character.transform.Find("Scout/Armature/Hip"+path);}
 Transform Bone(string path){return model.Find("2011x_ARM/Torso"+path);}
 [Fact] public void Bones_keep_bind_rotations_at_bind_pose_the_torso_moves_with_the_hip_and_matchPositions_puts_bones_on_peak() {
  var driver=new Retargeter(scene.Character.transform,model,map);
  // The hip is shifted by (0, .2, .1) and Apply is called without matchPositions. The torso must
  // then sit exactly that offset away from its bind position.
  Peak("").position+=new Vector3(0,.2f,.1f);driver.Apply(false);
  Assert.True(Vector3.Distance(model.TransformPoint(map.bones[0].modelPosition)+new Vector3(0,.2f,.1f),Bone("").position)<1e-4f);
  // With matchPositions, every mapped bone must sit within 0.001 of its PEAK bone. No PEAK bone
  // was turned, so each rotation must still equal the model's rotation times the stored bind
  // rotation.
  driver.Apply(true);
  foreach(var bone in map.bones) {
   Assert.True(Vector3.Distance(scene.Character.transform.Find(bone.peakPath).position,model.Find(bone.modelPath).position)<1e-3f,bone.modelPath);
   Assert.True(Quaternion.Angle(model.rotation*bone.modelRotation,model.Find(bone.modelPath).rotation)<.1f,bone.modelPath);
  }
 }
 [Fact] public void Fit_scales_the_model_and_places_hands_and_feet() {
  var driver=new Retargeter(scene.Character.transform,model,map);
  // Fit stretches the model to 1.1503 on y and pins the hands and feet to PEAK's. Turning Fit off
  // must bring the scale back to 1 and let the left hand drift more than .05 away, which shows the
  // earlier match came from fitting.
  driver.SetFit(true);driver.Apply(false);
  Assert.Equal(1.1503f,model.localScale.y,4);
  Assert.True(Vector3.Distance(Peak("/Mid/AimJoint/Torso/S_Shoulder_L/Arm_L/Elbow_L/Hand_L").position,Bone("/UpperTorso/LeftCollar/LeftArm/LeftForearm/LeftHand").position)<1e-4f);
  Assert.True(Vector3.Distance(Peak("/Hip_R/Leg_R/Knee_R/Foot_R").position,Bone("/RightThigh/RightCalf/RightFoot").position)<1e-4f);
  driver.SetFit(false);driver.Apply(false);
  Assert.Equal(1f,model.localScale.y,4);
  Assert.True(Vector3.Distance(Peak("/Mid/AimJoint/Torso/S_Shoulder_L/Arm_L/Elbow_L/Hand_L").position,Bone("/UpperTorso/LeftCollar/LeftArm/LeftForearm/LeftHand").position)>.05f);
 }
 [Fact] public void Missing_bones_are_left_out_none_throws_and_a_destroyed_one_invalidates() {
  // The ring finger is destroyed before the Retargeter is built, so it is simply left out of Count
  // without an exception. A PEAK bone destroyed afterwards must turn IsValid false, and a root
  // with no PEAK skeleton at all must throw.
  UnityEngine.Object.DestroyImmediate(Bone("/UpperTorso/LeftCollar/LeftArm/LeftForearm/LeftHand/LeftRing1").gameObject);
  var driver=new Retargeter(scene.Character.transform,model,map);
  Assert.Equal(46,driver.Count);Assert.True(driver.IsValid);
  UnityEngine.Object.DestroyImmediate(Peak("/Hip_L").gameObject);
  Assert.False(driver.IsValid);
  Assert.Throws<InvalidOperationException>(()=>new Retargeter(new GameObject("Empty").transform,model,map));
 }
 [Fact] public void VoiceMouth_gives_0_unless_enabled_and_transmitting_and_stays_within_0_to_1() {
  var mouth=new VoiceMouth();var c=scene.Character;
  // Feeding one sample of 1 while transmitting sets the meter to its full peak. At rate 10, Read
  // must climb above .99 within 30 frames and stay between 0 and 1 at every step.
  scene.Recorder.TransmitEnabled=true;scene.Recorder.Feed(new[]{1f});
  for(int i=0;i<30;i++){Engine.Frame();Assert.InRange(mouth.Read(c,true,10f),0f,1f);}
  Assert.True(mouth.Read(c,true,10f)>.99f);
  // A false second argument or a null character gives 0 outright.
  Assert.Equal(0f,mouth.Read(c,false,10f));Assert.Equal(0f,mouth.Read(null,true,10f));
  // Only one frame passes after transmission stops, so Read must drop to 0 at once rather than
  // fade. This holds even though the stub meter still holds the peak from the last Feed.
  scene.Recorder.TransmitEnabled=false;Engine.Frame();
  Assert.Equal(0f,mouth.Read(c,true,10f));
 }
 [Fact] public void JawPose_opens_from_rest_and_OpeningScale_0_keeps_it() {
  // Apply(1,1) must open the jaw more than 10 degrees from rest. Apply(1,0) right after must put
  // it back within .01 degrees, so each Apply works from the stored rest pose instead of adding to
  // the last one.
  var jaw=model.Find("2011x_ARM/Torso/UpperTorso/Head/LowerJaw");var rest=jaw.localRotation;var pose=new JawPose(model);
  pose.Apply(1f,1f);Assert.True(Quaternion.Angle(rest,jaw.localRotation)>10f);
  pose.Apply(1f,0f);Assert.True(Quaternion.Angle(rest,jaw.localRotation)<.01f);
  // A transform with no LowerJaw must be accepted, and Apply on it must not throw.
  new JawPose(new GameObject("No jaw").transform).Apply(1f,1f);
 }
}
