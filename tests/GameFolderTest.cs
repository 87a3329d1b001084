using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// The options load once per process and the game folder is the current folder, so no two tests run
// at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs in a game folder of its own and leaves the mod's options as it found them.
/// </summary>
public abstract class GameFolderTest : IDisposable
{
    private static readonly FieldInfo[] Options = typeof(WMMOptions.GameOptions).GetFields()
        .Concat(typeof(WMMOptions.VideoOptions).GetFields()).Where(_field => !_field.IsLiteral).ToArray();

    private readonly object[] _saved = Options.Select(_field => _field.GetValue(null)).ToArray();

    /// <summary>
    /// The test's Data/Config.
    /// </summary>
    protected readonly string Config = CreateGameFolder();

    public void Dispose()
    {
        for (var i = 0; i < Options.Length; i++)
        {
            Options[i].SetValue(null, _saved[i]);
        }
    }

    /// <summary>
    /// Makes a game folder, starts the game there and gives its Data/Config.
    /// </summary>
    protected static string CreateGameFolder()
    {
        var folder = Directory.CreateTempSubdirectory("wmm");
        Directory.SetCurrentDirectory(folder.FullName);
        return folder.CreateSubdirectory("Data/Config").FullName;
    }

    /// <summary>
    /// Runs a private loader of WMMOptions, as its static constructors do.
    /// </summary>
    protected static void Load(string _loader)
    {
        typeof(WMMOptions).GetMethod(_loader, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    }
}
