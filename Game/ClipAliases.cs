// Older names of the clip enums.
global using SoundClips = SoundClipNames;
global using MusicClips = MusicClipNames;
global using AmbientClips = AmbientClipNames;
