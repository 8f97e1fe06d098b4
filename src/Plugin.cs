/*
 * Loads an asset bundle holding a replacement character model and offers it as a skin through a
 * shared catalog registry. Each LateUpdate, while that skin is selected, it places a copy of the
 * model under the local player's Character, poses it from the game rig through a Retargeter, and
 * opens its jaw from the voice level. Every game renderer it hides is forced off each frame, and
 * Detach undoes all of it: it restores each saved render flag and the Animator culling mode, then
 * destroys the copy. Camera callbacks switch first-person parts or the head's shadow mode for each
 * camera and reset them afterwards. The Passport preview runs on its own retry timer, and errors
 * detach, wait five seconds and log each distinct message once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using Photon.Pun;
using PEAKSkinCatalog;
using UnityEngine;
using UnityEngine.Rendering;
namespace PEAK2011xStandalone {
/// <summary>
/// The late execution order runs this LateUpdate after scripts with default order, so the model
/// copies a rig pose that the game has already finished for this frame.
/// </summary>
[BepInPlugin(Guid,"2011x Local Model","0.4.0")][BepInDependency("garbevex.peak.skin.catalog","1.0.0")][DefaultExecutionOrder(32000)]
public sealed class Plugin:BaseUnityPlugin {
 public const string Guid="garbevex.peak.2011x.local";
 const string InstanceName="__2011x_LocalModel",PrefabPath="assets/2011x/standalone/2011x_local.prefab";
 /// <summary>
 /// A non-null owner means a model is attached; Attach sets owner, instance and retarget together
 /// and Detach clears them together.
 /// </summary>
 AssetBundle bundle;GameObject prefab,instance;Character owner;Retargeter retarget;BoneMap map;
 /// <summary>
 /// Each hidden renderer maps to its forceRenderingOff value from before the first hide, so Detach
 /// can put back exactly what the game had set.
 /// </summary>
 readonly Dictionary<Renderer,bool> hidden=new Dictionary<Renderer,bool>();
 readonly VoiceMouth voiceMouth=new VoiceMouth();
 /// <summary>
 /// The next... fields are unscaledTime deadlines, so retries still happen while timeScale is zero;
 /// lastError and lastState hold the last logged text so repeats are not logged again.
 /// </summary>
 float nextAttempt,nextScan;string lastError,lastState;
 ConfigEntry<bool> modEnabled,matchPositions,hideHeadNearCamera,skinEquipped,fitPlayer;
 SkinRegistration registration;
 PassportPreview passportPreview;
 float nextPassportAttempt;string lastPassportError;
 FirstPersonParts firstPersonParts;
 ConfigEntry<bool> handsAndFeetOnly,voiceMouthEnabled;
 ConfigEntry<float> mouthSensitivity,mouthOpeningScale;
 JawPose jawPose;
 float mouthAmount;
 string lastVoiceError;
 SkinnedMeshRenderer headRenderer;Transform headBone;
 Animator gameAnimator;AnimatorCullingMode oldCulling;
 bool IsEquipped { get { return registration!=null && !registration.IsDisposed && registration.IsSelected; } }
 void Awake() {
  modEnabled=Config.Bind("General","Enabled",true,"Enable the 2011x outfit option and local model replacement.");
  voiceMouthEnabled=Config.Bind("Voice","AnimateMouth",true,"Open LowerJaw while the existing PEAK voice recorder transmits speech. Respects push-to-talk/mute; no separate microphone capture.");
  mouthSensitivity=Config.Bind("Voice","Sensitivity",1f,new ConfigDescription("Voice response: raise for a quiet microphone, lower if it opens too much.",new AcceptableValueRange<float>(.1f,10f)));
  mouthOpeningScale=Config.Bind("Voice","OpeningScale",1f,new ConfigDescription("Maximum jaw opening relative to the calibrated limit. 1 is the full opening, 0 keeps the original smile.",new AcceptableValueRange<float>(0f,1f)));
  skinEquipped=Config.Bind("Appearance","Use2011x",false,"Select 2011x in Passport clothing (Fit) to equip it; select any standard outfit to remove it. Selected by the shared PEAK Skin Catalog; the catalog saves the authoritative skin ID.");
  handsAndFeetOnly=Config.Bind("Model","FirstPersonHandsAndFeet",true,"Show only gloves/fingers and shoes in the local first-person camera. Mirrors and Passport retain the complete model.");
 fitPlayer=Config.Bind("Model","FitToPlayer",true,"Match the standard character height (+15.03%), align wrists to held-item anchors and keep feet aligned. False restores 0.2.0 proportions and placement.");
  matchPositions=Config.Bind("Model","MatchGameJointPositions",false,"Experimental: stretch main joints to PEAK positions. Default preserves 2011x proportions.");
  hideHeadNearCamera=Config.Bind("Model","HideHeadNearCamera",true,"Hide the model's head when the main camera is inside it; keep its shadow. Full head returns when the camera is farther away.");
  try {
   // The bundle file must sit in the same folder as the plugin assembly.
   string path=Path.Combine(Path.GetDirectoryName(Info.Location),"2011x_local");
   if(!File.Exists(path)) throw new FileNotFoundException("Place 2011x_local next to PEAK2011xStandalone.dll",path);
   bundle=AssetBundle.LoadFromFile(path);
   if(!bundle) throw new InvalidDataException("Cannot load 2011x_local AssetBundle");
   prefab=bundle.LoadAsset<GameObject>(PrefabPath);
   // These checks reject a bundle of the wrong layout before any Character is touched, and the
   // catch below disables the component, which stops LateUpdate.
   if(!prefab||prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true).Length==0) throw new InvalidDataException("Standalone prefab or skinned mesh missing");
   if(!prefab.transform.Find("2011x_Head")) throw new InvalidDataException("Expected standalone bundle with separate head renderer");
   if(!prefab.transform.Find("__2011x_HandsAndFeet")) throw new InvalidDataException("Replace 2011x_local with the 0.2.3 bundle containing prebuilt hands and feet");
   if(prefab.GetComponentsInChildren<MonoBehaviour>(true).Length!=0) throw new InvalidDataException("Expected a standalone prefab without MonoBehaviours");
   map=Retargeter.ReadMap();
   EnsureRegistration();
  Logger.LogInfo("2011x 0.4.0 ready; shared catalog; snappy voice-driven LowerJaw; selected="+skinEquipped.Value+"; fitToPlayer="+fitPlayer.Value+"; 49 bones including Ring <- Middle; no UCustomPrefabs.");
  } catch(Exception ex){ Logger.LogError(ex); enabled=false; }
 }
 internal static bool Eligible(Character c){return c && c==Character.localCharacter && c.IsLocal && !c.isBot && !c.isScoutmaster && !c.isZombie && c.photonView && c.photonView.IsMine;}
 internal static bool RigReady(Character c){return c && c.refs!=null && c.refs.rigCreator && c.refs.animator;}
 void ReportState(string state){ if(state==lastState)return; lastState=state; Logger.LogInfo("2011x state: "+state); }
 void LateUpdate() {
  try {
   UpdateVoiceMouth();
   UpdatePassport();
   Character c=Character.localCharacter;
   // This is worked out fresh every frame, so a config change, an unequip or a Character change
   // takes effect on the next frame.
   bool wanted=modEnabled.Value && IsEquipped && prefab && Eligible(c) && c.gameObject.activeInHierarchy;
   // A model is detached when its owner is gone, no longer wanted or no longer the local
   // Character, when its copy was destroyed, or when any mapped bone on either side was destroyed.
   if(retarget!=null && (!owner||!wanted||c!=owner||!instance||!retarget.IsValid)) Detach();
   // The first matching reason is reported, and ReportState logs it only when it differs from the
   // last state.
   if(!wanted) { ReportState(!modEnabled.Value?"disabled by config":!skinEquipped.Value?"standard appearance selected; choose 2011x in Passport":!c?"waiting for local Character":"local Character inactive or not owned by this client"); return; }
   if(!owner&&Time.unscaledTime>=nextAttempt) {
    // Attach is tried at most once per second until it succeeds.
    nextAttempt=Time.unscaledTime+1f;
    if(!RigReady(c)) { ReportState("waiting for local rig/Animator references"); return; }
    Attach(c);
   }
   if(!owner) return;
   // Fit and position matching are read every frame, so config edits apply without reattaching.
   retarget.SetFit(fitPlayer.Value);
   // JawPose runs after the retarget so the jaw opening is laid over the retargeted pose.
   retarget.Apply(matchPositions.Value);
   if(jawPose!=null) jawPose.Apply(mouthAmount,mouthOpeningScale.Value);
   // BeforeCamera may change this for each camera; it is reset here as the default for cameras the
   // callbacks do not handle.
   if(headRenderer) headRenderer.shadowCastingMode=ShadowCastingMode.On;
   // Rescanning every half second picks up renderers the game adds to the Character after attach,
   // such as new hats.
   if(Time.unscaledTime>=nextScan){ nextScan=Time.unscaledTime+.5f; CollectRenderers(); }
   // Every recorded renderer is forced off again each frame, so a flag turned back on elsewhere
   // stays off while the model is shown.
   foreach(var pair in hidden) if(pair.Key) pair.Key.forceRenderingOff=true;
  } catch(Exception ex) {
   // On failure the standard model comes back at once and the next attach waits five seconds.
   Detach(); nextAttempt=Time.unscaledTime+5f;
   string message=ex.GetType().Name+": "+ex.Message;
   if(message!=lastError){lastError=message;Logger.LogError("Model attach/update failed; standard model restored. "+ex);}
  }
 }
 /// <summary>
 /// The registry calls this when the player picks a skin. The config is saved only on a real
 /// change, and both timers are cleared so the live model and the preview react on the next frame.
 /// </summary>
 void SelectSkin(bool equipped) {
  if(skinEquipped.Value!=equipped) { skinEquipped.Value=equipped; Config.Save(); }
  nextAttempt=0f; nextPassportAttempt=0f;
  if(!skinEquipped.Value) { Detach(); if(passportPreview!=null){passportPreview.Dispose();passportPreview=null;} }
  Logger.LogInfo("Passport appearance selected: "+(skinEquipped.Value?"2011x":"standard"));
 }
 void UpdateVoiceMouth() {
  // This runs first in LateUpdate, so the live model and the Passport preview both use this
  // frame's mouth amount. A voice error zeroes the mouth and leaves the model attached.
  try { mouthAmount=voiceMouth.Read(Character.localCharacter,modEnabled.Value && IsEquipped && voiceMouthEnabled.Value,mouthSensitivity.Value); }
  catch(Exception ex) { mouthAmount=0f; voiceMouth.Reset(); if(lastVoiceError!=ex.Message) { lastVoiceError=ex.Message; Logger.LogWarning("Voice mouth paused; model remains available: "+ex.Message); } }
 }
 /// <summary>
 /// Called from Awake and on every Passport update, so registration happens once the catalog
 /// becomes available, and again if the registry disposes the old registration.
 /// </summary>
 void EnsureRegistration() {
  if(registration!=null && !registration.IsDisposed) return;
  registration=null;
  var catalog=CatalogPlugin.Instance;
  if(!prefab || !catalog || !catalog.enabled || catalog.Registry==null || catalog.Registry.IsDisposed) return;
  byte[] icon;
  using(var stream=typeof(Plugin).Assembly.GetManifestResourceStream("PEAK2011xStandalone.icon.png")) {
   // A missing thumbnail throws; in Awake that disables the plugin, and in UpdatePassport it is
   // caught and retried after five seconds.
   if(stream==null) throw new InvalidDataException("Embedded skin thumbnail missing");
   using(var memory=new MemoryStream()) { stream.CopyTo(memory); icon=memory.ToArray(); }
  }
  // The delegate tells the catalog whether the skin can be offered now; SelectSkin receives the
  // player's choice.
  registration=catalog.Registry.Register(Guid,"2011x",icon,()=>isActiveAndEnabled && modEnabled.Value && prefab,SelectSkin);
 }
 void UpdatePassport() {
  // This wait is set only after an error; otherwise the Passport is checked every frame.
  if(Time.unscaledTime<nextPassportAttempt)return;
  try {
   EnsureRegistration();
   PassportManager passport=PassportManager.instance;
   if(!passport || !passport.uiObject || !passport.isOpen) { if(passportPreview!=null){passportPreview.Dispose();passportPreview=null;} return; }
   bool wanted=modEnabled.Value && IsEquipped && prefab && passport.dummy && passport.dummy.gameObject.activeInHierarchy;
   // The preview is rebuilt whenever the Passport swaps in a different dummy, because it is bound
   // to the dummy it was created with.
   if(passportPreview!=null && (!wanted || !passportPreview.IsValid || passportPreview.Dummy!=passport.dummy)) { passportPreview.Dispose(); passportPreview=null; }
   if(wanted) { if(passportPreview==null) passportPreview=new PassportPreview(passport.dummy,prefab,map); passportPreview.SetFit(fitPlayer.Value); passportPreview.Update(matchPositions.Value); passportPreview.SetMouth(mouthAmount,mouthOpeningScale.Value); }
   lastPassportError=null;
  } catch(Exception ex) {
   if(passportPreview!=null){passportPreview.Dispose();passportPreview=null;}
   nextPassportAttempt=Time.unscaledTime+5f;
   if(ex.Message!=lastPassportError){lastPassportError=ex.Message;Logger.LogError("Passport skin UI/preview: "+ex);}
  }
 }
 void DisposePassport() { if(passportPreview!=null){passportPreview.Dispose();passportPreview=null;} if(registration!=null){registration.Dispose();registration=null;} }
 void Attach(Character c) {
  // A leftover copy with the same name is deactivated first because Destroy takes effect only at
  // the end of the frame.
  var old=c.transform.Find(InstanceName); if(old){old.gameObject.SetActive(false);Destroy(old.gameObject);}
  // The copy stays inactive until setup finishes, so it never renders half-posed.
  var next=Instantiate(prefab,c.transform,false); next.name=InstanceName; next.SetActive(false);
  try {
   var driver=new Retargeter(c.transform,next.transform,map);
   var jaw=new JawPose(next.transform);
   driver.SetFit(fitPlayer.Value);
   // The copy takes the rig's layer, so camera culling masks treat it like the player body.
   foreach(Transform t in next.GetComponentsInChildren<Transform>(true)) t.gameObject.layer=c.refs.rigCreator.gameObject.layer;
   // updateWhenOffscreen keeps mesh bounds following bones that code moves, so the model is not
   // culled by stale bounds.
   foreach(var mesh in next.GetComponentsInChildren<SkinnedMeshRenderer>(true)) { mesh.enabled=true; mesh.forceRenderingOff=false; mesh.updateWhenOffscreen=true; }
   driver.Apply(matchPositions.Value);
   // The fields are assigned only after the first retarget succeeded, so a failed Attach leaves
   // the plugin detached.
   owner=c; instance=next; retarget=driver; jawPose=jaw;
   headRenderer=next.transform.Find("2011x_Head").GetComponent<SkinnedMeshRenderer>();
   headBone=next.transform.Find("2011x_ARM/Torso/UpperTorso/Head");
   firstPersonParts=new FirstPersonParts(next);
   // AlwaysAnimate keeps the hidden game body animating the bones the model copies; the old mode
   // is saved for Detach.
   gameAnimator=c.refs.animator; oldCulling=gameAnimator.cullingMode; gameAnimator.cullingMode=AnimatorCullingMode.AlwaysAnimate;
   CollectRenderers();
   next.SetActive(true); lastError=null;
   ReportState("attached to local Character in "+c.gameObject.scene.name);
   Logger.LogInfo("Attached 2011x to local Character "+c.GetInstanceID()+"; bones="+driver.Count+"; hidden renderers="+hidden.Count);
  } catch { next.SetActive(false); Destroy(next); throw; }
 }
 /// <summary>
 /// The filters skip the model's own renderers, renderers under another Character and anything
 /// under an Item, so held items stay visible.
 /// </summary>
 void Hide(Renderer r) {
  if(!r||!owner||r.transform.IsChildOf(instance.transform)) return;
  if(r.GetComponentInParent<Character>()!=owner || r.GetComponentInParent<Item>()) return;
  // Only the first hide records the original flag, so later scans do not overwrite it with true.
  if(!hidden.ContainsKey(r)) hidden.Add(r,r.forceRenderingOff);
  r.forceRenderingOff=true;
 }
 void HideAll(Renderer[] renderers) { if(renderers!=null) foreach(var renderer in renderers) Hide(renderer); }
 void CollectRenderers() {
  if(!owner || !instance) return;
  foreach(var renderer in owner.GetComponentsInChildren<SkinnedMeshRenderer>(true)) Hide(renderer);
  // The customization and hideTheBody references add renderers that are not skinned meshes, such
  // as the face, medal and hat shadows; each still goes through Hide's filters.
  var refs=owner.refs.customization?owner.refs.customization.refs:null;
  if(refs) {
   HideAll(refs.AllRenderers);
   HideAll(refs.PlayerRenderers);
   HideAll(refs.EyeRenderers);
   HideAll(refs.playerHats);
   Hide(refs.mouthRenderer);
   Hide(refs.accessoryRenderer);
   Hide(refs.medalRenderer);
   Hide(refs.headShadow);
   Hide(refs.blindRenderer);
   if(refs.thirdEye) foreach(var renderer in refs.thirdEye.GetComponentsInChildren<Renderer>(true)) Hide(renderer);
   if(refs.hatShadowMeshFilter) Hide(refs.hatShadowMeshFilter.GetComponent<Renderer>());
  }
  var body=owner.refs.hideTheBody;
  if(body) {
   Hide(body.headRend);
   Hide(body.medal);
   if(body.face) foreach(var renderer in body.face.GetComponentsInChildren<Renderer>(true)) Hide(renderer);
   if(body.shadowCasterHat) foreach(var renderer in body.shadowCasterHat.GetComponentsInChildren<Renderer>(true)) Hide(renderer);
  }
 }
 /// <summary>
 /// Every step checks for null, so this can run when nothing is attached, which OnDisable and
 /// OnDestroy rely on.
 /// </summary>
 void Detach() {
  if(firstPersonParts!=null) { firstPersonParts.Dispose(); firstPersonParts=null; }
  foreach(var pair in hidden) if(pair.Key) pair.Key.forceRenderingOff=pair.Value;
  hidden.Clear();
  if(gameAnimator) gameAnimator.cullingMode=oldCulling; gameAnimator=null;
  if(instance){instance.SetActive(false);Destroy(instance);} instance=null; retarget=null; owner=null;
  headRenderer=null; headBone=null; jawPose=null;
 }
 void OnEnable(){RenderPipelineManager.beginCameraRendering+=BeforeCamera;RenderPipelineManager.endCameraRendering+=AfterCamera;}
 void BeforeCamera(ScriptableRenderContext context,Camera camera) {
  // Hands-and-feet mode applies only to the main camera while the player is alive and conscious.
  // When it is active, the head check below is skipped.
  if(firstPersonParts!=null && handsAndFeetOnly.Value && owner && Eligible(owner)) { firstPersonParts.SetFirstPerson(camera==Camera.main && !owner.data.dead && !owner.data.fullyPassedOut); return; }
  if(!headRenderer || !headBone || !owner || !Eligible(owner)) return;
  // HeadVisibility picks the head's shadow mode for this camera from its distance to the head
  // bone.
  headRenderer.shadowCastingMode=HeadVisibility.ModeFor(camera,Camera.main,headBone,hideHeadNearCamera.Value);
 }
 void AfterCamera(ScriptableRenderContext context,Camera camera) {
  // Reset after every camera, so mirrors and the Passport camera render the full model with a
  // normal head.
  if(firstPersonParts!=null) firstPersonParts.SetFirstPerson(false);
  if(headRenderer)headRenderer.shadowCastingMode=ShadowCastingMode.On;
 }
 /// <summary>
 /// Unsubscribing first keeps the camera callbacks from touching parts that Detach is about to
 /// dispose.
 /// </summary>
 void OnDisable(){RenderPipelineManager.beginCameraRendering-=BeforeCamera;RenderPipelineManager.endCameraRendering-=AfterCamera;Detach();DisposePassport();voiceMouth.Reset();mouthAmount=0f;}
 /// <summary>
 /// Unload(true) also destroys the assets loaded from the bundle, so the prefab reference is
 /// cleared with it.
 /// </summary>
 void OnDestroy(){Detach();DisposePassport();if(bundle)bundle.Unload(true);bundle=null;prefab=null;}
}
}
