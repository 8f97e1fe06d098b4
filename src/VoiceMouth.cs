/*
 * Eases toward the character's Recorder peak times sensitivity (0–1, zero when not transmitting),
 * closing about 39% of the gap per call at 60 fps; when disabled or given no character it resets
 * to zero.
 */
using Photon.Voice.Unity;
using UnityEngine;
namespace PEAK2011xStandalone {
public sealed class VoiceMouth {
 const float Snappiness=30f;
 Character owner;Recorder recorder;float level;
 public float Read(Character character,bool enabled,float sensitivity) {
  if(!enabled||!character){Reset();return 0f;}
  if(character!=owner||!recorder){owner=character;recorder=character.GetComponentInChildren<Recorder>(true);}
  float target=recorder&&recorder.TransmitEnabled?Mathf.Clamp01(recorder.LevelMeter.CurrentPeakAmp*sensitivity):0f;
  level+=(target-level)*(1f-Mathf.Exp(-Snappiness*Time.deltaTime));
  return level;
 }
 public void Reset(){owner=null;recorder=null;level=0f;}
}
}
