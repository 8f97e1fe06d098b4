// Stand-in for PEAK's game classes (Assembly-CSharp): plain fields that the host sets.
using Photon.Pun;
using UnityEngine;
public class Character:MonoBehaviour {
 public static Character localCharacter;
 public bool IsLocal,isBot,isScoutmaster,isZombie;
 public PhotonView photonView;
 public CharacterRefs refs=new CharacterRefs();
 public CharacterData data=new CharacterData();
 public class CharacterRefs { public RigCreator rigCreator;public Animator animator;public CharacterCustomization customization;public HideTheBody hideTheBody; }
 public class CharacterData { public bool dead,fullyPassedOut; }
}
public class RigCreator:MonoBehaviour {}
public class CharacterCustomization:MonoBehaviour { public CustomizationRefs refs; }
public class CustomizationRefs:MonoBehaviour {
 public Renderer[] AllRenderers,PlayerRenderers,EyeRenderers,playerHats;
 public Renderer mouthRenderer,accessoryRenderer,medalRenderer,headShadow,blindRenderer,mainRenderer;
 public GameObject thirdEye;public MeshFilter hatShadowMeshFilter;
}
public class HideTheBody:MonoBehaviour { public Renderer headRend,medal;public GameObject face,shadowCasterHat; }
public class Item:MonoBehaviour {}
public class PassportManager:MonoBehaviour { public static PassportManager instance;public GameObject uiObject;public bool isOpen;public PlayerCustomizationDummy dummy; }
public class PlayerCustomizationDummy:MonoBehaviour { public CustomizationRefs refs;public Animator anim; }
