using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGenerate
{
    // "rigs": Demina animations and texture dictionaries and ProjectMercury particle effects, in
    // the plain text formats of stubs/Demina/ContentReaders.cs and
    // stubs/ProjectMercury/ParticleEffectReader.cs, from the short sources in Content/Rigs/:
    //
    // dictionaries.txt   "dict <asset>" starts a texture dictionary; the words of the lines after it
    //                    are its regions. Its sheet is the asset with "Dict" at the end turned into
    //                    "Compiled" (Animations/Man/_manDict: Animations/Man/_manCompiled). Every
    //                    region is the sheet's top left 16 by 16 pixels, pivoting on its middle.
    // animations.txt     "skeleton <name> <dictionary> <bone>..." names a set of bones. A bone is
    //                    name[/parent][=region]; +<skeleton> takes in that skeleton's bones. A bone
    //                    draws its region, else the dictionary's first; "-" for the dictionary makes
    //                    a skeleton only to take in. The lines after it are its animations, at
    //                    paths relative to the dictionary's folder or to the folder of the last
    //                    "in <folder>" line: "<name> [loop] [all] [<last frame>] [<trigger>[@frame]]...".
    //                    An animation has keyframes at frame 0, at each trigger's frame and at its
    //                    last frame (10 unless given; a trigger without a frame is on the last);
    //                    "all" gives it a texture line for every region of the dictionary.
    //                    "<bone>@<frame>=<x>,<y>,<rotation>" poses a bone, relative to its parent,
    //                    at a frame (a keyframe there); at a keyframe between two of its poses it is
    //                    on the straight line between them, before the first and after the last it
    //                    keeps them. "pose <name> <word>..." names such words (with {a,b}), which
    //                    "+<name>" in an animation line takes in.
    // effects.txt        "effect <name>..." starts the text of the effects ParticleEffects/<name>;
    //                    the lines up to the next "effect" are that text.
    // A line that starts with a space goes on from the line before it; {a,b} in a word stands for
    // a word with a and one with b; # starts a comment line.
    //
    // Textures that the dictionaries and effects name, beside those the code loads itself (a
    // placeholder of at least 16 by 16 pixels each):
    //   Animations/Bosses/buff_mechingtonCompiled
    //   Animations/Enemies/Alien/alienCompiled
    //   Animations/Mobs/Chicken/chickenCompiled
    //   Animations/Mobs/Deer/deerCompiled
    //   Animations/Mobs/Duglette/dugletteCompiled
    //   Animations/Mobs/Flyer/flyerCompiled
    //   Animations/Mobs/Geoguy/geoguyCompiled
    //   Animations/Mobs/Hog/hogCompiled
    //   Animations/Mobs/Kangit/kangitCompiled
    //   Animations/Mobs/Popper/popperCompiled
    //   Animations/Mobs/Puncher/puncherCompiled
    //   Animations/Mobs/Sheep/sheepCompiled
    //   Animations/Mobs/Spitter/spitterCompiled
    //   Animations/Mobs/Springtail/springtailCompiled
    //   Animations/NPCs/Dog/dogCompiled
    //   Animations/Prefabs/StaticPrefabs/AlienWreckage/alienWreckageCompiled
    //   Animations/Prefabs/StaticPrefabs/TechDoor/techDoorCompiled
    //   Animations/Vehicles/escapePodCompiled
    //   Consumable/Potions/SpikePotion/spikePotionCompiled
    //   Weapons/Guns/EnergyWeapons/ChargeCannon/chargeCannonCompiled
    //   Weapons/Guns/EnergyWeapons/TeslaGun/teslaGunCompiled
    //   ParticleEffects/particles/dot
    //   ParticleEffects/particles/smoke
    //   ParticleEffects/particles/spark
    static class Rigs
    {
        private const string DictionaryReader = "Demina.TextureDictionaryReader, Demina";
        private const string AnimationReader = "Demina.AnimationReader, Demina";
        private const string EffectReader = "ProjectMercury.ParticleEffectReader, ProjectMercury";
        private const int DefaultLastFrame = 10;

        private class Bone
        {
            public string Name;
            public string Parent;
            public string Region;
            /// <summary>
            /// From a skeleton taken in, whose region the dictionary may lack.
            /// </summary>
            public bool TakenIn;
        }

        private class Skeleton
        {
            public string Dictionary;
            public List<Bone> Bones = new List<Bone>();
        }

        public static void Write(string sourceDir, string outputDir)
        {
            string rigsDir = Path.Combine(sourceDir, "Rigs");
            Dictionary<string, List<string>> dictionaries = WriteDictionaries(Path.Combine(rigsDir, "dictionaries.txt"), outputDir);
            WriteAnimations(Path.Combine(rigsDir, "animations.txt"), outputDir, dictionaries);
            WriteEffects(Path.Combine(rigsDir, "effects.txt"), outputDir);
        }

        private static Dictionary<string, List<string>> WriteDictionaries(string source, string outputDir)
        {
            Dictionary<string, List<string>> dictionaries = new Dictionary<string, List<string>>();
            List<string> regions = null;
            foreach (string[] words in Lines(source))
            {
                if (words[0] == "dict")
                {
                    regions = new List<string>();
                    dictionaries.Add(words[1], regions);
                }
                else
                {
                    regions.AddRange(words.SelectMany(Expand));
                }
            }

            foreach (KeyValuePair<string, List<string>> dictionary in dictionaries)
            {
                if (!dictionary.Key.EndsWith("Dict"))
                    throw new FormatException(source + ": " + dictionary.Key + " does not end in Dict");
                StringBuilder text = new StringBuilder();
                text.Append("texture ").Append(dictionary.Key.Substring(0, dictionary.Key.Length - 4)).Append("Compiled\n");
                foreach (string region in dictionary.Value.Distinct())
                {
                    text.Append("region ").Append(region).Append(" 0 0 16 16 8 8\n");
                }
                WriteXnb(outputDir, dictionary.Key, DictionaryReader, text.ToString());
            }
            return dictionaries;
        }

        private static void WriteAnimations(string source, string outputDir, Dictionary<string, List<string>> dictionaries)
        {
            Dictionary<string, Skeleton> skeletons = new Dictionary<string, Skeleton>();
            Dictionary<string, string[]> poses = new Dictionary<string, string[]>();
            Skeleton skeleton = null;
            string folder = null;
            foreach (string[] words in Lines(source))
            {
                if (words[0] == "skeleton")
                {
                    skeleton = new Skeleton();
                    skeleton.Dictionary = words[2] == "-" ? null : words[2];
                    if (skeleton.Dictionary != null && !dictionaries.ContainsKey(skeleton.Dictionary))
                        throw new FormatException(source + ": no dictionary " + skeleton.Dictionary);
                    for (int i = 3; i < words.Length; i++)
                    {
                        if (words[i].StartsWith("+"))
                        {
                            foreach (Bone takenIn in skeletons[words[i].Substring(1)].Bones)
                            {
                                skeleton.Bones.Add(new Bone { Name = takenIn.Name, Parent = takenIn.Parent, Region = takenIn.Region, TakenIn = true });
                            }
                            continue;
                        }
                        Bone bone = new Bone();
                        string[] nameRegion = words[i].Split('=');
                        string[] nameParent = nameRegion[0].Split('/');
                        bone.Name = nameParent[0];
                        bone.Parent = nameParent.Length > 1 ? nameParent[1] : null;
                        bone.Region = nameRegion.Length > 1 ? nameRegion[1] : null;
                        skeleton.Bones.Add(bone);
                    }
                    skeletons.Add(words[1], skeleton);
                    folder = skeleton.Dictionary == null ? null : skeleton.Dictionary.Substring(0, skeleton.Dictionary.LastIndexOf('/'));
                }
                else if (words[0] == "in")
                {
                    folder = string.Join(" ", words.Skip(1));
                }
                else if (words[0] == "pose")
                {
                    poses.Add(words[1], words.Skip(2).SelectMany(Expand).ToArray());
                }
                else
                {
                    string asset = folder + "/" + words[0];
                    string[] takenIn = words.SelectMany(w => w.StartsWith("+") ? poses[w.Substring(1)] : new[] { w }).ToArray();
                    WriteXnb(outputDir, asset, AnimationReader, Animation(asset, skeleton, dictionaries[skeleton.Dictionary], takenIn));
                }
            }
        }

        /// <summary>
        /// The text of one animation: the skeleton's regions first, in the order of its bones, so
        /// that every animation of a skeleton gives a bone the same texture index.
        /// </summary>
        private static string Animation(string asset, Skeleton skeleton, List<string> regions, string[] words)
        {
            bool loop = false;
            bool all = false;
            int lastFrame = DefaultLastFrame;
            List<KeyValuePair<string, int>> triggers = new List<KeyValuePair<string, int>>();
            // Each posed bone's "x y rotation" by frame.
            Dictionary<string, SortedDictionary<int, float[]>> poses = new Dictionary<string, SortedDictionary<int, float[]>>();
            for (int i = 1; i < words.Length; i++)
            {
                int number;
                if (words[i].Contains('='))
                {
                    string[] bonePose = words[i].Split('=');
                    string[] boneFrame = bonePose[0].Split('@');
                    if (!skeleton.Bones.Any(b => b.Name == boneFrame[0]))
                        throw new FormatException(asset + ": no bone " + boneFrame[0] + " to pose");
                    if (!poses.ContainsKey(boneFrame[0]))
                        poses.Add(boneFrame[0], new SortedDictionary<int, float[]>());
                    poses[boneFrame[0]].Add(int.Parse(boneFrame[1], CultureInfo.InvariantCulture),
                        bonePose[1].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray());
                }
                else if (words[i] == "loop")
                    loop = true;
                else if (words[i] == "all")
                    all = true;
                else if (int.TryParse(words[i], NumberStyles.None, CultureInfo.InvariantCulture, out number))
                    lastFrame = number;
                else
                {
                    string[] triggerFrame = words[i].Split('@');
                    triggers.Add(new KeyValuePair<string, int>(triggerFrame[0], triggerFrame.Length > 1 ? int.Parse(triggerFrame[1], CultureInfo.InvariantCulture) : -1));
                }
            }

            List<string> textures = new List<string>();
            List<int> boneTextures = new List<int>();
            foreach (Bone bone in skeleton.Bones)
            {
                if (bone.Region != null && !bone.TakenIn && !regions.Contains(bone.Region))
                    throw new FormatException(asset + ": " + skeleton.Dictionary + " has no region " + bone.Region);
                string region = bone.Region != null && regions.Contains(bone.Region) ? bone.Region : regions[0];
                if (!textures.Contains(region))
                    textures.Add(region);
                boneTextures.Add(textures.IndexOf(region));
            }
            if (all)
                textures.AddRange(regions.Distinct().Where(r => !textures.Contains(r)).ToList());

            SortedDictionary<int, string> keyframes = new SortedDictionary<int, string>();
            keyframes[0] = null;
            keyframes[lastFrame] = null;
            foreach (KeyValuePair<string, int> trigger in triggers)
            {
                int frame = trigger.Value < 0 ? lastFrame : trigger.Value;
                if (frame > lastFrame || keyframes.ContainsKey(frame) && keyframes[frame] != null)
                    throw new FormatException(asset + ": trigger " + trigger.Key + " at frame " + frame);
                keyframes[frame] = trigger.Key;
            }
            foreach (int frame in poses.Values.SelectMany(p => p.Keys))
            {
                if (frame > lastFrame)
                    throw new FormatException(asset + ": pose at frame " + frame);
                if (!keyframes.ContainsKey(frame))
                    keyframes[frame] = null;
            }

            StringBuilder text = new StringBuilder();
            text.Append("loop ").Append(loop ? "true" : "false").Append('\n');
            foreach (string texture in textures)
            {
                text.Append("texture ").Append(skeleton.Dictionary).Append(' ').Append(texture).Append('\n');
            }
            foreach (KeyValuePair<int, string> keyframe in keyframes)
            {
                text.Append("keyframe ").Append(keyframe.Key);
                if (keyframe.Value != null)
                    text.Append(" trigger ").Append(keyframe.Value);
                text.Append('\n');
                // The first and last keyframes hold the rest pose (so a loop joins up); those
                // between turn each child bone a little. A posed bone takes its pose.
                string rotation = keyframe.Key == 0 || keyframe.Key == lastFrame ? "0" : "0.25";
                for (int i = 0; i < skeleton.Bones.Count; i++)
                {
                    Bone bone = skeleton.Bones[i];
                    int parent = bone.Parent == null ? -1 : skeleton.Bones.FindIndex(b => b.Name == bone.Parent);
                    if (bone.Parent != null && (parent < 0 || parent >= i))
                        throw new FormatException(asset + ": bone " + bone.Name + " has no parent " + bone.Parent + " before it");
                    text.Append("bone ").Append(bone.Name).Append(' ').Append(parent).Append(' ').Append(boneTextures[i])
                        .Append(poses.ContainsKey(bone.Name) ? Pose(poses[bone.Name], keyframe.Key) : parent < 0 ? " 0 0 0" : " 0 8 " + rotation).Append(" 1 1\n");
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// " x y rotation" of a posed bone at a frame: on the straight line between its poses before
        /// and after the frame, or its nearest pose.
        /// </summary>
        private static string Pose(SortedDictionary<int, float[]> poses, int frame)
        {
            KeyValuePair<int, float[]> before = poses.LastOrDefault(p => p.Key <= frame);
            KeyValuePair<int, float[]> after = poses.FirstOrDefault(p => p.Key >= frame);
            if (before.Value == null)
                before = after;
            if (after.Value == null)
                after = before;
            float amount = after.Key == before.Key ? 0 : (float)(frame - before.Key) / (after.Key - before.Key);
            return string.Concat(before.Value.Select((v, i) => " " + (v + (after.Value[i] - v) * amount).ToString(CultureInfo.InvariantCulture)));
        }

        private static void WriteEffects(string source, string outputDir)
        {
            List<string> names = null;
            StringBuilder text = null;
            foreach (string[] words in Lines(source).Concat(new[] { new[] { "effect" } }))
            {
                if (words[0] == "effect")
                {
                    if (names != null)
                    {
                        string effect = text.ToString();
                        int emitters = effect.Split('\n').Count(l => l.StartsWith("emitter "));
                        int textures = effect.Split('\n').Count(l => l.StartsWith("texture "));
                        if (emitters == 0 || emitters != textures)
                            throw new FormatException(source + ": " + names[0] + " needs one texture line to each emitter");
                        foreach (string name in names)
                        {
                            WriteXnb(outputDir, "ParticleEffects/" + name, EffectReader, effect);
                        }
                    }
                    names = words.Skip(1).SelectMany(Expand).ToList();
                    text = new StringBuilder();
                }
                else
                {
                    text.Append(string.Join(" ", words)).Append('\n');
                }
            }
        }

        private static void WriteXnb(string outputDir, string asset, string reader, string text)
        {
            Xnb.Write(Path.Combine(outputDir, asset + ".xnb"), new[] { reader }, writer => writer.Write(text));
        }

        /// <summary>
        /// The words of each line, with the lines that start with a space joined to the line
        /// before them, and without blank and comment lines.
        /// </summary>
        private static List<string[]> Lines(string source)
        {
            List<string> joined = new List<string>();
            foreach (string line in File.ReadAllLines(source))
            {
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#"))
                    continue;
                if (char.IsWhiteSpace(line[0]) && joined.Count > 0)
                    joined[joined.Count - 1] += " " + trimmed;
                else
                    joined.Add(trimmed);
            }
            return joined.Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToList();
        }

        /// <summary>
        /// "a_{b,c}_{d,e}" gives a_b_d, a_b_e, a_c_d and a_c_e.
        /// </summary>
        private static IEnumerable<string> Expand(string word)
        {
            int open = word.IndexOf('{');
            if (open < 0)
                return new[] { word };
            int close = word.IndexOf('}', open);
            string head = word.Substring(0, open);
            string tail = word.Substring(close + 1);
            return word.Substring(open + 1, close - open - 1).Split(',').SelectMany(choice => Expand(head + choice + tail));
        }
    }
}
