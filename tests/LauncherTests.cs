/*
 * Exercises MainViewModel and ApplicationContext end to end, using a ListSyncProvider that writes
 * into a fresh temporary folder for each test instance; Dispose deletes that folder. Each test
 * adds groups and shortcuts through the model, reorders and removes them, and then checks the
 * Index numbering, the joins between groups and shortcuts, and what a second context opened on the
 * same folder reads back.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zalsabex.RocketLaunch;
using Zalsabex.RocketLaunch.Data;
using Zalsabex.Stasy.SyncProvider;

public class LauncherTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public void Dispose()
    {
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Each call opens a new context on the same folder, so a later Open sees only what was
    /// committed.
    /// </summary>
    private ApplicationContext Open()
    {
        var context = new ApplicationContext(new ListSyncProvider(_folder));
        context.Initialize();
        return context;
    }

    /// <summary>
    /// Adds a group the way the window does, through NewLinkContainerName, then finds it by name in
    /// the context.
    /// </summary>
    private static LinkContainer AddGroup(MainViewModel model, ApplicationContext context, string name)
    {
        model.NewLinkContainerName = name;
        model.AddLinkContainer();
        return context.LinkContainers.Single(it => it.Name == name);
    }

    private static string[] Names(MainViewModel model)
    {
        return model.LinkContainers.Select(it => it.Name).ToArray();
    }

    private static string[] Paths(LinkContainer group)
    {
        return group.Links.OrderBy(it => it.Index).Select(it => it.Path).ToArray();
    }

    [Fact]
    public void GroupsAreAddedMovedAndRemoved()
    {
        var context = Open();
        var model = new MainViewModel(context, null);

        // A blank name adds no group. After each real add the name is cleared and the new group
        // takes the next Index, starting at 1.
        model.NewLinkContainerName = "  ";
        model.AddLinkContainer();
        Assert.Empty(context.LinkContainers);

        var a = AddGroup(model, context, "a");
        var b = AddGroup(model, context, "b");
        var c = AddGroup(model, context, "c");
        Assert.Equal(string.Empty, model.NewLinkContainerName);
        Assert.Equal(new[] { 1, 2, 3 }, new[] { a.Index, b.Index, c.Index });

        // Moving the first group up or the last one down changes nothing; moving c up swaps it
        // with b, then moving a down swaps it with c.
        model.MoveLinkContainerUp(a);
        model.MoveLinkContainerDown(c);
        Assert.Equal(new[] { "a", "b", "c" }, Names(model));
        model.MoveLinkContainerUp(c);
        Assert.Equal(new[] { "a", "c", "b" }, Names(model));
        model.MoveLinkContainerDown(a);
        Assert.Equal(new[] { "c", "a", "b" }, Names(model));

        // Removing a group directly from the context closes the gap, so c and b are renumbered 1
        // and 2.
        context.LinkContainers.Remove(a);
        Assert.Equal(new[] { "c", "b" }, Names(model));
        Assert.Equal(new[] { 1, 2 }, model.LinkContainers.Select(it => it.Index));
    }

    [Fact]
    public void ShortcutsAreAddedMovedAndRemoved()
    {
        var context = Open();
        var model = new MainViewModel(context, null);
        var group = AddGroup(model, context, "tools");
        foreach (var path in new[] { "/Tools/editor.exe", "/Tools/shell.exe", "/Tools/viewer.exe" })
            model.AddLink(group, path);
        // Shortcuts get Index 1 to 3 in the order they were added, point back to their group, and
        // show the file name without its extension.
        Link editor = group.Links.First(), viewer = group.Links.Last();
        Assert.Equal(3, viewer.Index);
        Assert.Same(group, viewer.LinkContainer);
        Assert.Equal("editor", editor.DisplayName);

        // Moves past either end are ignored; editor going right and then viewer going left gives
        // shell, viewer, editor.
        editor.SendLeft();
        viewer.SendRight();
        Assert.Equal(new[] { "/Tools/editor.exe", "/Tools/shell.exe", "/Tools/viewer.exe" }, Paths(group));
        editor.SendRight();
        viewer.SendLeft();
        Assert.Equal(new[] { "/Tools/shell.exe", "/Tools/viewer.exe", "/Tools/editor.exe" }, Paths(group));

        // Removing the shortcut at Index 1 (shell) renumbers the rest and also drops it from the
        // context.
        group.Links.Remove(group.Links.Single(it => it.Index == 1));
        Assert.Equal(new[] { 1, 2 }, group.Links.OrderBy(it => it.Index).Select(it => it.Index));
        Assert.Equal(new[] { "/Tools/viewer.exe", "/Tools/editor.exe" }, context.Links.OrderBy(it => it.Index).Select(it => it.Path));
    }

    [Fact]
    public void EverythingIsStoredAndReadBack()
    {
        var context = Open();
        var model = new MainViewModel(context, null);
        var gone = AddGroup(model, context, "gone");
        var tools = AddGroup(model, context, "tools");
        var games = AddGroup(model, context, "games");
        // Removing the group gone also deletes its shortcut, so three shortcuts are read back and
        // tools and games become Index 1 and 2; shell is moved before editor before the commit.
        model.AddLink(gone, "/Old/old.exe");
        model.AddLink(tools, "/Tools/editor.exe");
        model.AddLink(tools, "/Tools/shell.exe");
        model.AddLink(games, "/Games/chess.exe");
        tools.Links.Last().SendLeft();
        context.LinkContainers.Remove(gone);
        model.CommitContext();

        var reopened = Open();
        var readBack = new MainViewModel(reopened, null);
        Assert.Equal(new[] { "tools", "games" }, Names(readBack));
        Assert.Equal(new[] { 1, 2 }, readBack.LinkContainers.Select(it => it.Index));
        var groups = readBack.LinkContainers.ToArray();
        Assert.Equal(new[] { "/Tools/shell.exe", "/Tools/editor.exe" }, Paths(groups[0]));
        Assert.Equal(new[] { "/Games/chess.exe" }, Paths(groups[1]));
        // Every reloaded shortcut is joined back into its own group's Links.
        Assert.All(reopened.Links, it => Assert.Contains(it, it.LinkContainer.Links));
        Assert.Equal(3, reopened.Links.Count());
    }
}
