// Stand-in for the Unity engine (UnityEngine, .Rendering, .SceneManagement): a scene graph with Unity's messages and a frame call; its "screen" is a list per camera.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
#pragma warning disable 660,661
namespace UnityEngine {
public struct Vector3 {
 public float x,y,z;
 public Vector3(float x,float y,float z){this.x=x;this.y=y;this.z=z;}
 public static Vector3 one{get{return new Vector3(1,1,1);}}
 public static Vector3 right{get{return new Vector3(1,0,0);}}
 public float magnitude{get{return (float)Math.Sqrt(x*x+y*y+z*z);}}
 public static Vector3 operator+(Vector3 a,Vector3 b){return new Vector3(a.x+b.x,a.y+b.y,a.z+b.z);}
 public static Vector3 operator-(Vector3 a,Vector3 b){return new Vector3(a.x-b.x,a.y-b.y,a.z-b.z);}
 public static Vector3 operator*(Vector3 a,float d){return new Vector3(a.x*d,a.y*d,a.z*d);}
 public static Vector3 Scale(Vector3 a,Vector3 b){return new Vector3(a.x*b.x,a.y*b.y,a.z*b.z);}
 public static float Distance(Vector3 a,Vector3 b){return (a-b).magnitude;}
 public override string ToString(){return string.Format(CultureInfo.InvariantCulture,"({0:F3}, {1:F3}, {2:F3})",x,y,z);}
}
public struct Quaternion {
 public float x,y,z,w;
 public Quaternion(float x,float y,float z,float w){this.x=x;this.y=y;this.z=z;this.w=w;}
 public static Quaternion identity{get{return new Quaternion(0,0,0,1);}}
 public static Quaternion operator*(Quaternion a,Quaternion b){return new Quaternion(a.w*b.x+a.x*b.w+a.y*b.z-a.z*b.y,a.w*b.y-a.x*b.z+a.y*b.w+a.z*b.x,a.w*b.z+a.x*b.y-a.y*b.x+a.z*b.w,a.w*b.w-a.x*b.x-a.y*b.y-a.z*b.z);}
 public static Vector3 operator*(Quaternion q,Vector3 v){var p=q*new Quaternion(v.x,v.y,v.z,0)*Inverse(q);return new Vector3(p.x,p.y,p.z);}
 public static Quaternion Inverse(Quaternion q){float n=q.x*q.x+q.y*q.y+q.z*q.z+q.w*q.w;return new Quaternion(-q.x/n,-q.y/n,-q.z/n,q.w/n);}
 public static Quaternion AngleAxis(float angle,Vector3 axis){var a=axis*(1f/axis.magnitude);double h=angle*Math.PI/360;float s=(float)Math.Sin(h);return new Quaternion(a.x*s,a.y*s,a.z*s,(float)Math.Cos(h));}
 public static Quaternion Euler(float x,float y,float z){return AngleAxis(y,new Vector3(0,1,0))*AngleAxis(x,Vector3.right)*AngleAxis(z,new Vector3(0,0,1));}
 public static float Angle(Quaternion a,Quaternion b){double d=Math.Abs(a.x*b.x+a.y*b.y+a.z*b.z+a.w*b.w)/Math.Sqrt((a.x*a.x+a.y*a.y+a.z*a.z+a.w*a.w)*(b.x*b.x+b.y*b.y+b.z*b.z+b.w*b.w));return d>=1?0f:(float)(Math.Acos(d)*360/Math.PI);}
 public override string ToString(){return string.Format(CultureInfo.InvariantCulture,"({0:F4}, {1:F4}, {2:F4}, {3:F4})",x,y,z,w);}
}
public static class Mathf {
 public static float Clamp01(float value){return value<0f?0f:value>1f?1f:value;}
 public static float Exp(float power){return (float)Math.Exp(power);}
}
public static class Time { public static float unscaledTime{get;internal set;} public static float deltaTime{get;internal set;} }
/// <summary>
/// Fixed to true here; in Unity it is false outside play mode.
/// </summary>
public static class Application { public static bool isPlaying{get{return true;}} }
[AttributeUsage(AttributeTargets.Class)]
public sealed class DefaultExecutionOrder:Attribute { public readonly int order; public DefaultExecutionOrder(int order){this.order=order;} }
public class Object {
 static int ids;
 int id=++ids;string ownName;
 internal bool destroyed;
 public virtual string name{get{return ownName;}set{ownName=value;}}
 public int GetInstanceID(){return id;}
 public static implicit operator bool(Object o){return !ReferenceEquals(o,null)&&!o.destroyed;}
 public static bool operator==(Object a,Object b){bool x=a,y=b;return x&&y?ReferenceEquals(a,b):x==y;}
 public static bool operator!=(Object a,Object b){return !(a==b);}
 /// <summary>
 /// Only GameObjects can be copied here, and components are shallow MemberwiseClone copies whose
 /// fields still point at the original's objects; Unity deep-copies serialized fields and remaps
 /// references inside the copied hierarchy.
 /// </summary>
 public static T Instantiate<T>(T original,Transform parent,bool worldPositionStays) where T:Object {
  var source=original as GameObject;
  var copy=Copy(source,parent);copy.name=source.name+"(Clone)";
  if(worldPositionStays){copy.transform.position=source.transform.position;copy.transform.rotation=source.transform.rotation;}
  copy.Sync();return copy as T;
 }
 static GameObject Copy(GameObject source,Transform parent) {
  var copy=new GameObject(source.name){layer=source.layer,tag=source.tag};copy.active=source.active;
  var t=copy.transform;t.SetParent(parent,false);t.localPosition=source.transform.localPosition;t.localRotation=source.transform.localRotation;t.localScale=source.transform.localScale;
  foreach(var c in source.components.Skip(1)) { var k=(Component)c.MemberwiseClone();k.id=++ids;k.gameObject=copy;if(k is Behaviour b)b.awoken=b.live=false;copy.components.Add(k); }
  foreach(var child in source.transform.children) Copy(child.gameObject,t);
  return copy;
 }
 /// <summary>
 /// Destruction happens at once here; Unity defers Destroy to the end of the current frame.
 /// </summary>
 public static void Destroy(Object o){DestroyImmediate(o);}
 public static void DestroyImmediate(Object o){if(o)o.Kill();}
 /// <summary>
 /// A destroyed lone component is only flagged here: it stays in its GameObject's list, gets no
 /// OnDisable or OnDestroy, and a live Behaviour keeps receiving Update. Unity removes it and sends
 /// both messages.
 /// </summary>
 internal virtual void Kill(){destroyed=true;}
}
public sealed class GameObject:Object {
 internal readonly List<Component> components=new List<Component>();
 internal bool active=true;
 public int layer;public string tag="Untagged";
 public GameObject(string name){this.name=name;components.Add(new Transform{gameObject=this});Engine.roots.Add(this);}
 public Transform transform{get{return (Transform)components[0];}}
 public bool activeInHierarchy{get{return active&&(transform.parent==null||transform.parent.gameObject.activeInHierarchy);}}
 public Scene scene{get{return new Scene{name=Engine.SceneName};}}
 public void SetActive(bool value){if(active==value)return;active=value;Sync();}
 internal void Sync(){foreach(var b in GetComponentsInChildren<Behaviour>(true))b.Sync();}
 public T AddComponent<T>() where T:Component,new(){var c=new T{gameObject=this};components.Add(c);if(c is Behaviour b)b.Sync();return c;}
 public T GetComponent<T>(){return components.OfType<T>().FirstOrDefault();}
 public T[] GetComponentsInChildren<T>(bool includeInactive){var list=new List<T>();Collect(list,includeInactive);return list.ToArray();}
 void Collect<T>(List<T> list,bool includeInactive){if(!includeInactive&&!activeInHierarchy)return;list.AddRange(components.OfType<T>());foreach(var child in transform.children)child.gameObject.Collect(list,includeInactive);}
 /// <summary>
 /// Inactive ancestors are searched here too; Unity's default skips inactive GameObjects.
 /// </summary>
 public T GetComponentInParent<T>(){for(var t=transform;t!=null;t=t.parent){var c=t.gameObject.GetComponent<T>();if(c!=null)return c;}return default(T);}
 internal override void Kill() {
  var all=GetComponentsInChildren<Behaviour>(true);
  foreach(var b in all) if(b.live){b.live=false;b.Send("OnDisable");}
  foreach(var b in all) if(b.awoken) b.Send("OnDestroy");
  foreach(var t in GetComponentsInChildren<Transform>(true)){t.gameObject.destroyed=true;foreach(var c in t.gameObject.components)c.destroyed=true;}
  if(transform.parent!=null)transform.parent.children.Remove(transform);
  Engine.roots.Remove(this);
 }
}
public class Component:Object {
 public GameObject gameObject{get;internal set;}
 public Transform transform{get{return gameObject.transform;}}
 public override string name{get{return gameObject.name;}set{gameObject.name=value;}}
 public T GetComponent<T>(){return gameObject.GetComponent<T>();}
 public T GetComponentInChildren<T>(bool includeInactive){return gameObject.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();}
 public T[] GetComponentsInChildren<T>(bool includeInactive){return gameObject.GetComponentsInChildren<T>(includeInactive);}
 public T GetComponentInParent<T>(){return gameObject.GetComponentInParent<T>();}
}
public class Behaviour:Component {
 bool on=true;internal bool awoken,live;
 public bool enabled{get{return on;}set{if(on==value)return;on=value;Sync();}}
 public bool isActiveAndEnabled{get{return on&&gameObject.activeInHierarchy;}}
 internal void Sync() {
  if(destroyed)return;
  bool active=gameObject.activeInHierarchy;
  if(active&&!awoken){awoken=true;Send("Awake");}
  bool wanted=on&&active&&!destroyed;
  if(wanted&&!live){live=true;Send("OnEnable");}
  else if(!wanted&&live){live=false;Send("OnDisable");}
 }
 internal void Send(string message){var m=GetType().GetMethod(message,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic,null,Type.EmptyTypes,null);if(m!=null)m.Invoke(this,null);}
}
public class MonoBehaviour:Behaviour {}
public sealed class Transform:Component {
 Transform up;internal readonly List<Transform> children=new List<Transform>();
 public Vector3 localPosition;public Quaternion localRotation=Quaternion.identity;public Vector3 localScale=Vector3.one;
 public Transform parent{get{return up;}}
 public void SetParent(Transform value,bool worldPositionStays) {
  var p=position;var r=rotation;
  if(up!=null)up.children.Remove(this);else Engine.roots.Remove(gameObject);
  up=value;
  if(up!=null)up.children.Add(this);else Engine.roots.Add(gameObject);
  if(worldPositionStays){position=p;rotation=r;}
  gameObject.Sync();
 }
 public Vector3 TransformPoint(Vector3 p){var l=localPosition+localRotation*Vector3.Scale(localScale,p);return up!=null?up.TransformPoint(l):l;}
 public Vector3 InverseTransformPoint(Vector3 p){if(up!=null)p=up.InverseTransformPoint(p);var l=Quaternion.Inverse(localRotation)*(p-localPosition);return new Vector3(l.x/localScale.x,l.y/localScale.y,l.z/localScale.z);}
 public Vector3 position{get{return up!=null?up.TransformPoint(localPosition):localPosition;}set{localPosition=up!=null?up.InverseTransformPoint(value):value;}}
 public Quaternion rotation{get{return up!=null?up.rotation*localRotation:localRotation;}set{localRotation=up!=null?Quaternion.Inverse(up.rotation)*value:value;}}
 public Transform Find(string path){var t=this;foreach(var part in path.Split('/')){t=t.children.Find(c=>c.name==part);if(t==null)return null;}return t;}
 public bool IsChildOf(Transform value){for(var t=this;t!=null;t=t.up)if(t==value)return true;return false;}
}
public class Renderer:Component { public bool enabled=true,forceRenderingOff;public ShadowCastingMode shadowCastingMode=ShadowCastingMode.On; }
public class SkinnedMeshRenderer:Renderer { public bool updateWhenOffscreen; }
public class MeshRenderer:Renderer {}
public class MeshFilter:Component {}
public enum AnimatorCullingMode { AlwaysAnimate,CullUpdateTransforms,CullCompletely }
public class Animator:Behaviour { public AnimatorCullingMode cullingMode; }
public class Camera:Behaviour {
 public readonly List<(Renderer renderer,ShadowCastingMode mode)> Drawn=new List<(Renderer,ShadowCastingMode)>();
 public static Camera main{get{return Engine.All<Camera>().FirstOrDefault(c=>c.enabled&&c.gameObject.tag=="MainCamera");}}
}
public sealed class AssetBundle:Object {
 static readonly List<AssetBundle> loaded=new List<AssetBundle>();
 string asset;string[][] lines;readonly List<GameObject> built=new List<GameObject>();
 public static AssetBundle[] GetAllLoadedAssetBundles(){return loaded.ToArray();}
 /// <summary>
 /// Reads a line-based text description, not a Unity binary bundle; a missing file, or any file
 /// containing a NUL character, gives null.
 /// </summary>
 public static AssetBundle LoadFromFile(string path) {
  var all=File.Exists(path)?File.ReadAllText(path):"\0";
  var text=all.Split('\n').Select(l=>l.Trim()).Where(l=>l!=""&&!l.StartsWith("#")).ToArray();
  if(all.Contains("\0")||text.Length<2||!text[0].EndsWith(".prefab"))return null;
  var lines=text.Skip(1).Select(l=>l.Split((char[])null,StringSplitOptions.RemoveEmptyEntries)).ToArray();
  var seen=new HashSet<string>();
  foreach(var f in lines) {
   int n=f.Length>0&&f[f.Length-1]=="SkinnedMeshRenderer"?f.Length-1:f.Length,slash=f[0].LastIndexOf('/');
   if(n!=1&&n!=4||f.Skip(1).Take(n-1).Any(s=>!float.TryParse(s,NumberStyles.Float,CultureInfo.InvariantCulture,out _))||slash>=0&&!seen.Contains(f[0].Substring(0,slash))||!seen.Add(f[0]))return null;
  }
  var bundle=new AssetBundle{name=Path.GetFileName(path),asset=text[0],lines=lines};loaded.Add(bundle);return bundle;
 }
 /// <summary>
 /// Only the first line's asset path matches, ignoring case, and each call builds a fresh hierarchy
 /// outside the scene; Unity returns the same loaded asset every time.
 /// </summary>
 public T LoadAsset<T>(string name) where T:Object {
  if(!string.Equals(name,asset,StringComparison.OrdinalIgnoreCase))return null;
  var root=new GameObject(Path.GetFileNameWithoutExtension(asset));Engine.roots.Remove(root);built.Add(root);
  foreach(var f in lines) {
   int slash=f[0].LastIndexOf('/');
   var go=new GameObject(f[0].Substring(slash+1));go.transform.SetParent(slash<0?root.transform:root.transform.Find(f[0].Substring(0,slash)),false);
   if(f.Length>=4)go.transform.position=new Vector3(float.Parse(f[1],CultureInfo.InvariantCulture),float.Parse(f[2],CultureInfo.InvariantCulture),float.Parse(f[3],CultureInfo.InvariantCulture));
   if(f[f.Length-1]=="SkinnedMeshRenderer")go.AddComponent<SkinnedMeshRenderer>();
  }
  return root as T;
 }
 public void Unload(bool unloadAllLoadedObjects){if(unloadAllLoadedObjects)foreach(var g in built)DestroyImmediate(g);built.Clear();loaded.Remove(this);destroyed=true;}
}
public static class Engine {
 internal static readonly List<GameObject> roots=new List<GameObject>();
 public static string SceneName="SampleScene";
 internal static IEnumerable<T> All<T>(){return roots.ToArray().SelectMany(g=>g.GetComponentsInChildren<T>(false));}
 public static void Reset(){foreach(var g in roots.ToArray())Object.DestroyImmediate(g);Time.unscaledTime=Time.deltaTime=0f;}
 public static void Frame(float deltaTime=1f/60) {
  Time.deltaTime=deltaTime;Time.unscaledTime+=deltaTime;
  var behaviours=All<Behaviour>().OrderBy(b=>{var a=b.GetType().GetCustomAttribute<DefaultExecutionOrder>();return a!=null?a.order:0;}).ToArray();
  // No Start message is sent before a behaviour's first Update, unlike Unity.
  foreach(var b in behaviours) if(b.live) b.Send("Update");
  foreach(var b in behaviours) if(b.live) b.Send("LateUpdate");
  foreach(var camera in All<Camera>().Where(c=>c.enabled).ToArray()) {
   RenderPipelineManager.Raise(true,camera);
   camera.Drawn.Clear();
   // Every enabled renderer on an active object is drawn by every enabled camera, with no
   // layer-mask or frustum culling as in Unity.
   foreach(var r in All<Renderer>()) if(r.enabled&&!r.forceRenderingOff) camera.Drawn.Add((r,r.shadowCastingMode));
   RenderPipelineManager.Raise(false,camera);
  }
 }
}
}
namespace UnityEngine.SceneManagement { public struct Scene { public string name{get;internal set;} } }
namespace UnityEngine.Rendering {
public enum ShadowCastingMode { Off,On,TwoSided,ShadowsOnly }
public struct ScriptableRenderContext {}
public static class RenderPipelineManager {
 public static event Action<ScriptableRenderContext,Camera> beginCameraRendering,endCameraRendering;
 /// <summary>
 /// Raised for every enabled camera on every frame; in Unity these events fire only under a
 /// scriptable render pipeline.
 /// </summary>
 internal static void Raise(bool begin,Camera camera){var e=begin?beginCameraRendering:endCameraRendering;if(e!=null)e(new ScriptableRenderContext(),camera);}
}
}
