// Stand-in for the PEAK Skin Catalog plug-in: the shared registry of skins that the Passport's clothing tab offers; it saves the chosen skin ID.
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
namespace PEAKSkinCatalog {
[BepInPlugin("garbevex.peak.skin.catalog","PEAK Skin Catalog","1.0.0")]
public sealed class CatalogPlugin:BaseUnityPlugin {
 public static CatalogPlugin Instance{get;private set;}
 public SkinRegistry Registry{get;private set;}
 void Awake(){Instance=this;Registry=new SkinRegistry(Config);}
 void OnDestroy(){Registry.IsDisposed=true;}
}
public sealed class SkinRegistry {
 readonly ConfigFile config;readonly ConfigEntry<string> selected;
 public readonly List<SkinRegistration> Skins=new List<SkinRegistration>();
 public bool IsDisposed{get;internal set;}
 internal string SelectedId{get{return selected.Value;}}
 internal SkinRegistry(ConfigFile config){this.config=config;selected=config.Bind("Catalog","SelectedSkin","","Skin ID chosen in the Passport's clothing; empty for a standard outfit.");}
 public SkinRegistration Register(string id,string name,byte[] icon,Func<bool> isAvailable,Action<bool> onSelected){var skin=new SkinRegistration(this,id,name,icon,isAvailable,onSelected);Skins.Add(skin);return skin;}
 public bool Select(string id) {
  var next=Skins.Find(s=>s.Id==id);
  if(id!=null&&(next==null||!next.isAvailable()))return false;
  var previous=Skins.Find(s=>s.IsSelected);
  selected.Value=id??"";config.Save();
  if(previous!=null&&previous!=next)previous.onSelected(false);
  if(next!=null)next.onSelected(true);
  return true;
 }
}
public sealed class SkinRegistration:IDisposable {
 readonly SkinRegistry registry;internal readonly Func<bool> isAvailable;internal readonly Action<bool> onSelected;
 public readonly string Id,Name;public readonly byte[] Icon;
 internal SkinRegistration(SkinRegistry registry,string id,string name,byte[] icon,Func<bool> isAvailable,Action<bool> onSelected){this.registry=registry;Id=id;Name=name;Icon=icon;this.isAvailable=isAvailable;this.onSelected=onSelected;}
 public bool IsDisposed{get;private set;}
 public bool IsSelected{get{return !IsDisposed&&registry.SelectedId==Id;}}
 public void Dispose(){IsDisposed=true;registry.Skins.Remove(this);}
}
}
