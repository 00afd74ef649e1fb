// The host's part: what a game script on an iPhone does with iPlayer, one UpdateTexture a frame.
using System;
using UnityEngine;

Application.platform = RuntimePlatform.IPhonePlayer;
var player = new iPlayer.iPlayer(args[0]);
var material = new Material();
player.addMaterial(material);
player.play();
player.UpdateTexture();
if (player.Width == 0)
{
    Console.WriteLine("cannot play " + args[0]);
    return 1;
}
Console.WriteLine($"video {player.Width}x{player.Height}, {player.FPS} fps, {player.Duration} s");
while (!player.IsFinished)
{
    player.UpdateTexture();
    Console.WriteLine($"time {player.CurrentTime} s, material shows the texture: {material.mainTexture == player.OutPutTexture}");
}
Console.WriteLine($"finished at {player.CurrentTime} s");
player.stop();
return 0;
