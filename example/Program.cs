// The start: builds PEAK's scene, loads the plug-ins as BepInEx does, then runs one frame after each action read from standard input.
var scene=new PeakScene();
for(string line;(line=System.Console.ReadLine())!=null;) {
 if(line.Trim()=="") continue;
 try { var output=scene.Run(line); if(output!="") System.Console.WriteLine(output); }
 catch(System.Exception ex) { System.Console.WriteLine(ex.Message); }
}
