// Stand-in for BepInEx 5 (BepInEx, .Configuration, .Logging): the plug-in base class, its console log and its .cfg settings file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
namespace BepInEx {
[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin:Attribute { public readonly string GUID,Name,Version; public BepInPlugin(string guid,string name,string version){GUID=guid;Name=name;Version=version;} }
[AttributeUsage(AttributeTargets.Class,AllowMultiple=true)]
public sealed class BepInDependency:Attribute { public readonly string DependencyGUID,MinimumVersion; public BepInDependency(string guid,string minimumVersion){DependencyGUID=guid;MinimumVersion=minimumVersion;} }
public sealed class PluginInfo { public string Location{get;internal set;} }
public abstract class BaseUnityPlugin:MonoBehaviour {
 public PluginInfo Info{get;private set;}
 protected ManualLogSource Logger{get;private set;}
 public ConfigFile Config{get;private set;}
 protected BaseUnityPlugin() {
  var meta=GetType().GetCustomAttribute<BepInPlugin>();
  Info=new PluginInfo{Location=GetType().Assembly.Location};
  Logger=new ManualLogSource(meta.Name);
  Config=new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(),"BepInEx","config",meta.GUID+".cfg"));
 }
}
}
namespace BepInEx.Logging {
public sealed class ManualLogSource {
 public readonly string SourceName;
 public ManualLogSource(string sourceName){SourceName=sourceName;}
 public void LogInfo(object data){Log("Info",data);}
 public void LogWarning(object data){Log("Warning",data);}
 public void LogError(object data){Log("Error",data);}
 void Log(string level,object data){Console.WriteLine("[{0,-7}:{1,10}] {2}",level,SourceName,data);}
}
}
namespace BepInEx.Configuration {
public sealed class ConfigDescription { public readonly string Description; public readonly AcceptableValueBase AcceptableValues; public ConfigDescription(string description,AcceptableValueBase acceptableValues=null){Description=description;AcceptableValues=acceptableValues;} }
public abstract class AcceptableValueBase { public abstract object Clamp(object value); }
public sealed class AcceptableValueRange<T>:AcceptableValueBase where T:IComparable {
 public readonly T MinValue,MaxValue;
 public AcceptableValueRange(T minValue,T maxValue){MinValue=minValue;MaxValue=maxValue;}
 public override object Clamp(object value){var v=(T)value;return v.CompareTo(MinValue)<0?MinValue:v.CompareTo(MaxValue)>0?MaxValue:v;}
}
public abstract class ConfigEntryBase { internal ConfigDescription Description; internal abstract object Boxed{get;} }
public sealed class ConfigEntry<T>:ConfigEntryBase {
 T value;
 /// <summary>
 /// Setting Value here only clamps; it raises no SettingChanged event and does not save the file,
 /// whereas BepInEx's ConfigEntry does both by default.
 /// </summary>
 public T Value{get{return value;}set{this.value=Description.AcceptableValues!=null?(T)Description.AcceptableValues.Clamp(value):value;}}
 internal override object Boxed{get{return value;}}
}
public sealed class ConfigFile {
 readonly string path;
 readonly Dictionary<(string section,string key),string> saved=new Dictionary<(string,string),string>();
 readonly Dictionary<(string section,string key),ConfigEntryBase> entries=new Dictionary<(string,string),ConfigEntryBase>();
 public ConfigFile(string path) {
  this.path=path;
  if(!File.Exists(path))return;
  string section="";
  foreach(var line in File.ReadAllLines(path).Select(l=>l.Trim())) {
   int equals=line.IndexOf('=');
   if(line.StartsWith("[")&&line.EndsWith("]"))section=line.Substring(1,line.Length-2);
   else if(!line.StartsWith("#")&&equals>0)saved[(section,line.Substring(0,equals).Trim())]=line.Substring(equals+1).Trim();
  }
 }
 public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,string description){return Bind(section,key,defaultValue,new ConfigDescription(description));}
 public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,ConfigDescription configDescription) {
  ConfigEntryBase old;
  if(entries.TryGetValue((section,key),out old))return (ConfigEntry<T>)old;
  var entry=new ConfigEntry<T>{Description=configDescription??new ConfigDescription("")};
  entry.Value=defaultValue;
  string text;
  // Saved text is read with Convert.ChangeType here, not BepInEx's TOML converter, so types that
  // converter handles, such as enums, are not read the same way.
  if(saved.TryGetValue((section,key),out text)) try { entry.Value=(T)Convert.ChangeType(text,typeof(T),CultureInfo.InvariantCulture); } catch(FormatException) {}
  entries[(section,key)]=entry;Save();
  return entry;
 }
 public void Save() {
  foreach(var pair in entries) saved[pair.Key]=pair.Value.Boxed is bool b?(b?"true":"false"):Convert.ToString(pair.Value.Boxed,CultureInfo.InvariantCulture);
  var file=new StringBuilder();
  foreach(var section in saved.Keys.Select(k=>k.section).Distinct()) {
   file.Append('[').Append(section).Append("]\n");
   foreach(var pair in saved.Where(p=>p.Key.section==section)) {
    ConfigEntryBase entry;
    file.Append(entries.TryGetValue(pair.Key,out entry)?"\n## "+entry.Description.Description+"\n":"\n").Append(pair.Key.key).Append(" = ").Append(pair.Value).Append('\n');
   }
   file.Append('\n');
  }
  Directory.CreateDirectory(Path.GetDirectoryName(path));
  File.WriteAllText(path,file.ToString());
 }
}
}
