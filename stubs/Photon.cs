// Stand-in for Photon PUN 2 and Photon Voice 2: a PhotonView's ownership and the voice Recorder's transmit switch and level meter.
using System;
using System.Linq;
using Photon.Voice;
namespace Photon.Pun { public class PhotonView:UnityEngine.MonoBehaviour { public bool IsMine; } }
namespace Photon.Voice { public interface ILevelMeter { float CurrentPeakAmp{get;} } }
namespace Photon.Voice.Unity {
public class Recorder:UnityEngine.MonoBehaviour {
 sealed class Meter:ILevelMeter { public float CurrentPeakAmp{get;set;} }
 readonly Meter meter=new Meter();
 public bool TransmitEnabled;
 public ILevelMeter LevelMeter{get{return meter;}}
 public void Feed(float[] samples){meter.CurrentPeakAmp=TransmitEnabled&&isActiveAndEnabled&&samples.Length>0?samples.Max(s=>Math.Abs(s)):0f;}
}
}
