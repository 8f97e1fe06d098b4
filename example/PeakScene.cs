// The host's part: PEAK's scene built in the stand-ins, BepInEx adding both plug-ins, and the player's actions, one frame after each.
using System;
using System.Globalization;
using System.Linq;
using PEAK2011xStandalone;
using PEAKSkinCatalog;
using Photon.Pun;
using Photon.Voice.Unity;
using UnityEngine;
public sealed class PeakScene {
 public readonly Character Character;public readonly PassportManager Passport;public readonly Camera Camera;public readonly Recorder Recorder;
 public readonly GameObject Manager;public readonly CatalogPlugin Catalog;public readonly Plugin Plugin;
 /// <summary>
 /// Looked up again on every access; it is null if Rig built no bone at this path, and then the
 /// camera action throws.
 /// </summary>
 public Transform Head{get{return Character.transform.Find("Scout/Armature/Hip/Mid/AimJoint/Torso/Head");}}
 public PeakScene() {
  // Reset destroys every root left from an earlier scene and zeroes the clock, so a second
  // PeakScene starts empty; GameObject.scene reports SceneName.
  Engine.Reset();Engine.SceneName="Airport";
  Character=Node("Character",null).AddComponent<Character>();
  // The 90° turn about Y is in place before Rig runs, so the rig is built in this pose and
  // "behind" the character is −X.
  Character.transform.position=new Vector3(10,0,5);Character.transform.rotation=Quaternion.Euler(0,90,0);
  var scout=Rig(Character.transform,10);
  Character.IsLocal=true;Character.localCharacter=Character;
  Character.photonView=Character.gameObject.AddComponent<PhotonView>();Character.photonView.IsMine=true;
  Character.refs.rigCreator=scout.gameObject.AddComponent<RigCreator>();
  Character.refs.animator=Animator(scout);
  var refs=scout.gameObject.AddComponent<CustomizationRefs>();
  refs.mainRenderer=Part<SkinnedMeshRenderer>(scout,"Body");refs.PlayerRenderers=new Renderer[]{refs.mainRenderer};
  refs.EyeRenderers=new Renderer[]{Part<MeshRenderer>(Head,"Eyes")};refs.playerHats=new Renderer[]{Part<MeshRenderer>(Head,"Hat")};refs.mouthRenderer=Part<MeshRenderer>(Head,"Mouth");
  Character.refs.customization=Character.gameObject.AddComponent<CharacterCustomization>();Character.refs.customization.refs=refs;
  Character.refs.hideTheBody=Character.gameObject.AddComponent<HideTheBody>();Character.refs.hideTheBody.headRend=Part<MeshRenderer>(Head,"HeadMesh");
  Part<MeshRenderer>(Character.transform.Find("Scout/Armature/Hip/Mid/AimJoint/Torso/S_Shoulder_R/Arm_R/Elbow_R/Hand_R"),"Item").gameObject.AddComponent<Item>();
  Recorder=Character.gameObject.AddComponent<Recorder>();
  Passport=Node("PassportManager",null).AddComponent<PassportManager>();PassportManager.instance=Passport;
  // The UI starts inactive, so any behaviour under it, the dummy's included, gets no Awake or
  // OnEnable until "passport open".
  Passport.uiObject=Node("UI",Passport.transform);Passport.uiObject.SetActive(false);Passport.transform.position=new Vector3(0,-100,0);
  Passport.dummy=Node("Dummy",Passport.uiObject.transform).AddComponent<PlayerCustomizationDummy>();
  var dummyRig=Rig(Passport.dummy.transform,5);
  Passport.dummy.refs=dummyRig.gameObject.AddComponent<CustomizationRefs>();Passport.dummy.refs.mainRenderer=Part<SkinnedMeshRenderer>(dummyRig,"Body");
  Passport.dummy.anim=Animator(dummyRig);
  // Camera.main finds this camera by its tag. The camera action runs the first frame since Reset,
  // before either plug-in exists, and puts the camera 3 units behind the head: the 90° turn maps
  // (0,0,−3) to (−3,0,0).
  var camera=Node("Main Camera",null);camera.tag="MainCamera";Camera=camera.AddComponent<Camera>();Run("camera away");
  // Both plug-ins share one object, with CatalogPlugin added first, so unload destroys them
  // together.
  Manager=Node("BepInEx_Manager",null);Catalog=Manager.AddComponent<CatalogPlugin>();Plugin=Manager.AddComponent<Plugin>();
 }
 static GameObject Node(string name,Transform parent){var node=new GameObject(name);if(parent!=null)node.transform.SetParent(parent,false);return node;}
 /// <summary>
 /// Copies the parent's layer, so renderers take the rig's layer (10 or 5).
 /// </summary>
 static T Part<T>(Transform parent,string name) where T:Component,new(){var part=Node(name,parent);part.layer=parent.gameObject.layer;return part.AddComponent<T>();}
 static Animator Animator(Transform rig){var animator=rig.gameObject.AddComponent<Animator>();animator.cullingMode=AnimatorCullingMode.CullUpdateTransforms;return animator;}
 static Transform Rig(Transform root,int layer) {
  // Walks each bone's peakPath, creating missing nodes at their parent's pose, then sets the
  // bone's world pose relative to root. A parent posed after its child would drag the child along,
  // so the map's order matters.
  foreach(var bone in Retargeter.ReadMap().bones) {
   var t=root;
   foreach(var part in bone.peakPath.Split('/')) t=t.Find(part)??Node(part,t).transform;
   t.position=root.TransformPoint(bone.peakPosition);t.rotation=root.rotation*bone.peakRotation;
  }
  // Every node under Scout, inactive ones too, gets the layer; this needs the map to have created
  // Scout.
  var scout=root.Find("Scout");
  foreach(var t in scout.GetComponentsInChildren<Transform>(true)) t.gameObject.layer=layer;
  return scout;
 }
 public Transform Find(string path) {
  var name=path.Split('/')[0];
  // The first segment picks one of four roots by name, skipping destroyed ones, so BepInEx_Manager
  // paths fail after unload; "Character/Scout" finds Scout under Character. On no match it throws,
  // and Program prints the message.
  var root=new[]{Character.gameObject,Passport.gameObject,Camera.gameObject,Manager}.FirstOrDefault(g=>g&&g.name==name);
  var found=root==null?null:path==name?root.transform:root.transform.Find(path.Substring(name.Length+1));
  if(found==null) throw new ArgumentException("No object at "+path);
  return found;
 }
 public static string PathOf(Transform t){return t.parent==null?t.name:PathOf(t.parent)+"/"+t.name;}
 static float F(string s){return float.Parse(s,CultureInfo.InvariantCulture);}
 public string Run(string line) {
  // Splits on any whitespace; an empty line or a missing argument throws, which is why Program
  // skips blank lines.
  var f=line.Split((char[])null,StringSplitOptions.RemoveEmptyEntries);
  string output="";
  switch(f[0]) {
   // "standard" selects null; otherwise a skin whose Name matches gives its Id, and an unmatched
   // word is passed on as an Id itself.
   case "select": Catalog.Registry.Select(f[1]=="standard"?null:Catalog.Registry.Skins.Where(s=>s.Name==f[1]).Select(s=>s.Id).FirstOrDefault()??f[1]);break;
   case "passport": Passport.isOpen=f[1]=="open";Passport.uiObject.SetActive(Passport.isOpen);break;
   // For amplitude a, the recorder transmits only when a>0 and gets 480 samples of a·sin(0.2i),
   // whose peak is just under |a|, so "talk 0.5" leaves the meter near 0.5 for this action's
   // frame.
   case "talk": Recorder.TransmitEnabled=F(f[1])>0;Recorder.Feed(Enumerable.Range(0,480).Select(i=>F(f[1])*(float)Math.Sin(i*.2)).ToArray());break;
   case "camera": Camera.transform.position=f[1]=="head"?Head.position:Head.position+Character.transform.rotation*new Vector3(0,0,-3);break;
   case "turn": Find(f[1]).localRotation=Quaternion.Euler(F(f[2]),F(f[3]),F(f[4]));break;
   case "where": var t=Find(f[1]);output=f[1]+" position "+t.position+" rotation "+t.rotation;break;
   // Reports what the previous frame drew, since this action's frame runs only after the output is
   // built.
   case "draw": output=string.Join("\n",Camera.Drawn.Select(d=>PathOf(d.renderer.transform)+" "+d.mode));break;
   // Runs N−1 frames here plus the one below, so "frames 3" advances three frames and 0 or 1
   // advance one.
   case "frames": for(int i=1;i<int.Parse(f[1]);i++) Engine.Frame();break;
   case "unload": UnityEngine.Object.Destroy(Manager);break;
   default: throw new ArgumentException("Unknown action: "+line);
  }
  Engine.Frame();
  return output;
 }
}
