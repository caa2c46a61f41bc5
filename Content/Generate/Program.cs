// Writes, from the sources under Content/, the content that mgcb can't build here: Demina
// animations and texture dictionaries, ProjectMercury particle effects, XACT audio, songs, sound
// effects and compiled effects. Usage: ContentGenerate <sourceContentDir> <outputContentDir>
namespace ContentGenerate
{
    static class Program
    {
        static void Main(string[] args)
        {
            string sourceDir = args[0], outputDir = args[1];
            Rigs.Write(sourceDir, outputDir);
            Audio.Write(sourceDir, outputDir);
            Effects.Write(sourceDir, outputDir);
        }
    }
}
