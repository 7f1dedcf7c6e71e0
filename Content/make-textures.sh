#!/usr/bin/env bash
# Makes the blank placeholder textures (ImageMagick): one plain colour at the size the code draws.
set -euo pipefail
cd "$(dirname "$0")"
blank() { convert -size "$2" "xc:#$3" -strip "PNG8:$1.png"; }
blank FE_Splash 1280x720 2a3a4a
blank gradient 128x128 303848
blank blank 4x4 ffffff
cd Sprites
blank WhiteSquare 4x4 ffffff
blank Speech_box 64x64 ffffff
blank FE_Intro 512x384 8080c0
blank FE_Outro 512x384 c08080
blank FE_Denali 512x384 6a8fb5
blank FE_Matterhorn 512x384 b8c4d0
blank FE_Fiji 512x384 4fb06a
blank FE_Cyprus 512x384 d0a860
for location in Denali Matterhorn Fiji Cyprus; do
    blank FE_LevelComplete$location 80x80 e0c040
    blank FE_LanvaVik_$location 160x320 70b0e0
done
blank FE_Levelincomplete 80x80 808080
blank Background 1280x720 3a4a5a
blank BG_Intro 1280x720 303848
blank HUD_Dr_Denali 256x320 c0a080
blank HUD_Dr_Scientist 256x320 a0c080
blank Outrobox 480x256 f0f0f0
blank IntroBG 1024x600 404858
for i in 1 2 3 4 5; do blank Tut_0$i 800x450 5a6a7a; done
blank Continue_A 256x64 40a040
blank HowToPlay1 1280x720 284050
blank Loading_front 256x256 e0e0e0
blank Loading_middle 256x256 60a0e0
blank BG_Denali 1920x1080 8fb0d0
blank BG_FIGI 1920x1080 60b0a0
blank BG_Matterhorn 1920x1080 b0c0d8
blank BG_Cyprus 1920x1080 d8c090
# A light mask: a white disc on transparent.
convert -size 256x256 xc:none -fill white -draw "circle 128,128 128,1" -strip "PNG32:Freshness Circle.png"
