using System;
using System.IO;
using System.Text;
using Assets.Scripts;
using PlayFab;
using UnityEngine;
using Xunit;

// The program as Player starts it (boot, menu, game scenes), on simulated frames, with the stand-ins in a fresh folder.
public abstract class SceneTest : IDisposable
{
    protected readonly StringBuilder Log = new StringBuilder();
    readonly string folder = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));

    protected SceneTest()
    {
        EngineHost.Reset();
        Directory.CreateDirectory(folder);
        PlayFabStandIn.DataFolder = folder;
        PlayFabStandIn.Reset();
        EngineHost.LogWriter = new StringWriter(Log);
        Fresh();
        Program.Start(folder, null, "127.0.0.1", 8888);
        RunUntil(() => AccountPage.instance != null && GameObject.Find("CanvaStartupErrors") == null); // the menu, ready
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        EngineHost.LogWriter = null;
        Fresh();
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }

    // The statics a new program run starts with, so the next start boots into the menu again.
    static void Fresh()
    {
        ControlCenter.ControlCenterAwoke = false;
        PersistentData.HasMenuRunAtLeastOnce = false;
        Matchmaker.ForceServerSelectedTrue = false;
        PersistentData.LoginName = PersistentData.LoginPassword = string.Empty;
        UIHandler.InGame = false;
        SceneRejoiner.SceneRejoinerActive = false; // quitting in a match starts a rejoin
        typeof(ControlCenter).GetField("OnTitleDataSuccessCalled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
    }

    // Typing into a field, as a person at the screen does.
    protected static void Type(TMPro.TMP_InputField field, string text)
    {
        field.text = text;
        EngineHost.Step(1f / 60f);
    }

    protected void RunUntil(Func<bool> done, float seconds = 10)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++)
        {
            EngineHost.Step(1f / 60f);
        }
        Assert.True(done(), "timed out; log:\n" + Log.ToString(Math.Max(0, Log.Length - 6000), Math.Min(6000, Log.Length)));
    }
}
