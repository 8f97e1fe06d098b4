/*
 * Runs the whole plug-in end to end through PeakScene's text commands. The tests check what the
 * plug-in leaves on the scene, in the config file and in the log. Every test starts a new scene
 * through Start, which by default wipes the BepInEx folder and sends Console output into the
 * test's own log so log lines can be asserted. Passing fresh:false keeps the config saved by the
 * previous scene. All tests share the BepInEx folder, Console and the bundle file beside the test
 * assembly, so parallel runs are turned off for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using PEAK2011xStandalone;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization=true)]
public class PluginTests {
 /// <summary>
 /// Cfg is the file the plug-in saves its settings to. Model is the local model's path from the
 /// scene root, as used with Find.
 /// </summary>
 internal const string Cfg="BepInEx/config/garbevex.peak.2011x.local.cfg",Model="Character/__2011x_LocalModel";
 readonly StringWriter log=new StringWriter();
 /// <summary>
 /// Settings text is written to the config file before PeakScene is built, so the plug-in binds
 /// those values on load instead of its defaults.
 /// </summary>
 PeakScene Start(string settings=null,bool fresh=true) {
  if(fresh&&Directory.Exists("BepInEx")) Directory.Delete("BepInEx",true);
  if(settings!=null){Directory.CreateDirectory("BepInEx/config");File.WriteAllText(Cfg,settings);}
  Console.SetOut(log);
  return new PeakScene();
 }
 static Transform ModelOf(PeakScene s){return s.Character.transform.Find("__2011x_LocalModel");}
 /// <summary>
 /// Single throws unless the camera drew exactly one renderer with that name, so every use also
 /// checks that the part is drawn once.
 /// </summary>
 static ShadowCastingMode Mode(Camera camera,string name){return camera.Drawn.Single(d=>d.renderer.name==name).mode;}
 /// <summary>
 /// A second camera placed at the head shows which draw modes depend on being the main camera
 /// rather than on distance to the head.
 /// </summary>
 static Camera Mirror(PeakScene s){var camera=new GameObject("Mirror").AddComponent<Camera>();camera.transform.position=s.Head.position;return camera;}
 [Fact] public void Load_binds_the_settings_and_registers_the_skin() {
  var s=Start();
  Assert.Contains("[Info   :2011x Local Model] 2011x 0.4.0 ready;",log.ToString());
  // Nine key-value lines in the file mean nine settings were bound and saved.
  Assert.Equal(9,File.ReadAllLines(Cfg).Count(l=>l.Contains(" = ")));
  var skin=Assert.Single(s.Catalog.Registry.Skins);
  Assert.Equal("2011x",skin.Name);Assert.Equal(Plugin.Guid,skin.Id);Assert.NotEmpty(skin.Icon);
 }
 [Theory][InlineData(null)][InlineData("not a bundle")]
 public void A_missing_or_wrong_bundle_is_logged_and_disables_the_plugin(string content) {
  var path=Path.Combine(AppContext.BaseDirectory,"2011x_local");
  File.Move(path,path+".off");
  try {
   if(content!=null) File.WriteAllText(path,content);
   var s=Start();s.Run("select 2011x");
   Assert.Contains("[Error  :2011x Local Model]",log.ToString());
   Assert.False(s.Plugin.enabled);Assert.Empty(s.Catalog.Registry.Skins);Assert.Null(ModelOf(s));
  } finally { File.Delete(path);File.Move(path+".off",path); }
 }
 [Fact] public void Outfit_choice_is_saved_and_the_catalog_restores_it_at_the_next_start() {
  // Selecting writes Use2011x = true. The second Start keeps that config, and one frame is enough
  // for the saved choice to bring the model back. Choosing the standard outfit then writes false
  // and removes the model.
  var s=Start();s.Run("select 2011x");
  Assert.Contains("Use2011x = true",File.ReadAllText(Cfg));Assert.Contains("Passport appearance selected: 2011x",log.ToString());
  s=Start(fresh:false);s.Run("frames 1");
  Assert.NotNull(ModelOf(s));
  s.Run("select standard");
  Assert.Contains("Use2011x = false",File.ReadAllText(Cfg));Assert.Null(ModelOf(s));
 }
 [Fact] public void Local_model_replaces_the_character_until_a_standard_outfit_is_chosen() {
  // The body renderer and a held Item's renderer are captured first, so the test can show that
  // only the character's own renderers get hidden.
  var s=Start();var body=s.Character.refs.customization.refs.mainRenderer;var item=s.Character.GetComponentInChildren<Item>(true).GetComponent<Renderer>();
  s.Run("select 2011x");
  // The model goes on layer 10, and PEAK's body and head renderers are forced off. The Animator is
  // switched to AlwaysAnimate so the hidden character's bones keep updating for the model to
  // follow. The standard outfit sets it back to CullUpdateTransforms.
  Assert.Equal(10,ModelOf(s).gameObject.layer);
  Assert.True(body.forceRenderingOff);Assert.True(s.Character.refs.hideTheBody.headRend.forceRenderingOff);Assert.False(item.forceRenderingOff);
  Assert.Equal(AnimatorCullingMode.AlwaysAnimate,s.Character.refs.animator.cullingMode);
  s.Run("select standard");
  Assert.Null(ModelOf(s));Assert.False(body.forceRenderingOff);Assert.Equal(AnimatorCullingMode.CullUpdateTransforms,s.Character.refs.animator.cullingMode);
 }
 [Fact] public void Model_follows_a_turned_peak_bone() {
  var s=Start();s.Run("select 2011x");
  var leg=s.Find("Character/Scout/Armature/Hip/Hip_L/Leg_L");var thigh=s.Find(Model+"/2011x_ARM/Torso/LeftThigh");
  var legBefore=leg.rotation;var thighBefore=thigh.rotation;
  // Turning the leg 40 degrees must turn the thigh more than 20 degrees. The thigh must also
  // follow the leg's world rotation change: that change applied to the thigh's old rotation must
  // land within .5 degrees of its new rotation.
  s.Run("turn Character/Scout/Armature/Hip/Hip_L/Leg_L 40 0 0");
  Assert.True(Quaternion.Angle(thighBefore,thigh.rotation)>20f);
  Assert.True(Quaternion.Angle(leg.rotation*Quaternion.Inverse(legBefore)*thighBefore,thigh.rotation)<.5f);
 }
 [Fact] public void Passport_preview_stands_on_the_dummy_while_open() {
  var s=Start();var dummy=s.Passport.dummy;var body=dummy.refs.mainRenderer;
  // Opening the Passport builds a preview on layer 5 under the dummy and hides the dummy's own
  // body. Turning the dummy's head must turn the preview's head. Closing removes the preview and
  // restores the dummy's renderer and culling mode.
  s.Run("select 2011x");s.Run("passport open");
  var head=dummy.transform.Find("__2011x_PassportPreview/2011x_ARM/Torso/UpperTorso/Head");var before=head.rotation;
  Assert.True(body.forceRenderingOff);Assert.Equal(5,head.gameObject.layer);Assert.Equal(AnimatorCullingMode.AlwaysAnimate,dummy.anim.cullingMode);
  s.Run("turn PassportManager/UI/Dummy/Scout/Armature/Hip/Mid/AimJoint/Torso/Head 0 40 0");
  Assert.True(Quaternion.Angle(before,head.rotation)>20f);
  s.Run("passport close");
  Assert.Null(dummy.transform.Find("__2011x_PassportPreview"));Assert.False(body.forceRenderingOff);Assert.Equal(AnimatorCullingMode.CullUpdateTransforms,dummy.anim.cullingMode);
 }
 [Fact] public void Jaw_opens_while_talking_and_closes_when_silent() {
  var s=Start();s.Run("select 2011x");
  var jaw=s.Find(Model+"/2011x_ARM/Torso/UpperTorso/Head/LowerJaw");var rest=jaw.localRotation;
  // Four frames of full voice must open the jaw more than 15 degrees, and ten silent frames must
  // bring it within 1 degree of rest.
  s.Run("talk 1");s.Run("frames 4");
  Assert.True(Quaternion.Angle(rest,jaw.localRotation)>15f);
  s.Run("talk 0");s.Run("frames 10");
  Assert.True(Quaternion.Angle(rest,jaw.localRotation)<1f);
 }
 [Fact] public void Head_is_drawn_as_shadow_only_near_the_main_camera() {
  // Hands and feet are turned off here so only the head is handled specially. Near the main camera
  // the head casts shadows only, while the body and the mirror's view of the head stay fully
  // drawn. Moving the camera away draws the head again.
  var s=Start("[Model]\nFirstPersonHandsAndFeet = false\n");var mirror=Mirror(s);
  s.Run("select 2011x");s.Run("camera head");
  Assert.Equal(ShadowCastingMode.ShadowsOnly,Mode(s.Camera,"2011x_Head"));Assert.Equal(ShadowCastingMode.On,Mode(s.Camera,"2011x_Body"));Assert.Equal(ShadowCastingMode.On,Mode(mirror,"2011x_Head"));
  s.Run("camera away");
  Assert.Equal(ShadowCastingMode.On,Mode(s.Camera,"2011x_Head"));
 }
 [Fact] public void First_person_draws_body_and_head_as_shadow_only_unless_dead() {
  // With default settings the main camera sees body and head as shadows only, while the separate
  // hands-and-feet mesh is drawn in full. The mirror still sees the body. Once the character is
  // dead, one frame brings the body back to full drawing.
  var s=Start();var mirror=Mirror(s);
  s.Run("select 2011x");
  Assert.Equal(ShadowCastingMode.ShadowsOnly,Mode(s.Camera,"2011x_Body"));Assert.Equal(ShadowCastingMode.ShadowsOnly,Mode(s.Camera,"2011x_Head"));
  Assert.Equal(ShadowCastingMode.On,Mode(s.Camera,"__2011x_HandsAndFeet"));Assert.Equal(ShadowCastingMode.On,Mode(mirror,"2011x_Body"));
  s.Character.data.dead=true;s.Run("frames 1");
  Assert.Equal(ShadowCastingMode.On,Mode(s.Camera,"2011x_Body"));
 }
 [Fact] public void Disabling_and_unloading_restore_everything_and_unregister() {
  var s=Start();var registry=s.Catalog.Registry;var body=s.Character.refs.customization.refs.mainRenderer;
  s.Run("select 2011x");s.Run("passport open");
  // One frame after the plug-in is disabled, the model and the Passport preview must both be gone
  // and both bodies unhidden. The culling mode must be restored and the skin removed from the
  // catalog. Unloading must then leave no asset bundle loaded.
  s.Plugin.enabled=false;s.Run("frames 1");
  Assert.Null(ModelOf(s));Assert.Null(s.Passport.dummy.transform.Find("__2011x_PassportPreview"));Assert.False(body.forceRenderingOff);Assert.False(s.Passport.dummy.refs.mainRenderer.forceRenderingOff);
  Assert.Equal(AnimatorCullingMode.CullUpdateTransforms,s.Character.refs.animator.cullingMode);Assert.Empty(registry.Skins);
  s.Run("unload");
  Assert.Empty(AssetBundle.GetAllLoadedAssetBundles());
 }
 [Theory][InlineData("bot")][InlineData("scoutmaster")][InlineData("zombie")][InlineData("not mine")]
 public void A_character_that_is_not_eligible_loses_the_model(string kind) {
  var s=Start();var c=s.Character;
  s.Run("select 2011x");Assert.NotNull(ModelOf(s));
  // Each case breaks one eligibility condition after the model already exists. One frame later the
  // model must be gone and the body shown again.
  if(kind=="bot")c.isBot=true;else if(kind=="scoutmaster")c.isScoutmaster=true;else if(kind=="zombie")c.isZombie=true;else c.photonView.IsMine=false;
  s.Run("frames 1");
  Assert.Null(ModelOf(s));Assert.False(c.refs.customization.refs.mainRenderer.forceRenderingOff);
 }
 [Fact] public void Model_waits_for_the_rig() {
  // With the Animator reference missing, selecting only logs that it is waiting and builds
  // nothing. Once the reference is back, 70 frames give the plug-in time to retry and build the
  // model.
  var s=Start();var animator=s.Character.refs.animator;s.Character.refs.animator=null;
  s.Run("select 2011x");
  Assert.Null(ModelOf(s));Assert.Contains("waiting for local rig/Animator references",log.ToString());
  s.Character.refs.animator=animator;s.Run("frames 70");
  Assert.NotNull(ModelOf(s));
 }
}
