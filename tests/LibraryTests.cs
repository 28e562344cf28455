/*
 * Exercises the standalone helpers: multi-tagging, CSV reading and writing, localized text and
 * per-sprite shader seeds. Only the seed test plays a level. Results are read from return values
 * and from the warning and info lines that the base class collects from the log.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs 10 to 13: tags, CSV, localized text and sprite seeds.</summary>
public class LibraryTests : GameTest
{
    /// <summary>An object whose MultiTag holds tags from the start, as one set in the inspector.</summary>
    private static GameObject Tagged(string name, params string[] tags)
    {
        // The object stays inactive while the private tags list is filled by reflection and is
        // then activated. Whatever runs on enabling therefore sees the tags already set, as it
        // would with inspector values, and the registry test shows them declared.
        var go = new GameObject(name);
        go.SetActive(false);
        var multiTag = go.AddComponent<MultiTag>();
        typeof(MultiTag).GetField("tags", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(multiTag, tags.ToList());
        go.SetActive(true);
        return go;
    }

    [Fact]
    public void MultiTagGivesObjectsSeveralTagsAndFindsThem()
    {
        var boss = Tagged("Boss", "Enemy", "Large");
        var crate = Tagged("Crate", "Prop");
        // Hidden carries Enemy but is inactive, so the search for Enemy returns only boss. A plain
        // object with no MultiTag compares false.
        Tagged("Hidden", "Enemy").SetActive(false);
        Assert.True(MultiTag.CompareTag(boss, "Large"));
        Assert.False(MultiTag.CompareTag(crate, "Enemy"));
        Assert.False(MultiTag.CompareTag(new GameObject("Plain"), "Enemy"));
        Assert.Equal(new[] { boss }, MultiTag.FindGameObjectsWithTag("Enemy"));
        Assert.Same(crate, MultiTag.FindGameObjectWithTag("Prop"));
        Assert.Subset(MultiTag.GetAllDeclaredTags(), new HashSet<string> { "Enemy", "Large", "Prop" });
    }

    [Fact]
    public void TagEditsWarnOnMistakesAndKeepTheDeclaredRegistry()
    {
        var multiTag = Tagged("Box", "Crate").GetComponent<MultiTag>();
        // Sequence: adding the duplicate Crate warns, adding the empty tag warns, Loot is added,
        // Crate is removed, and removing Nothing warns, leaving only Loot. Crate stays declared
        // after it is removed, and checking or searching for Typo, which is not declared, logs the
        // possible-typo warning.
        multiTag.AddTag("Crate");
        multiTag.AddTag("");
        multiTag.AddTag("Loot");
        multiTag.RemoveTag("Crate");
        multiTag.RemoveTag("Nothing");
        Assert.Equal(new[] { "Loot" }, multiTag.GetTags());
        Assert.True(MultiTag.IsTagDeclared("Crate"));
        Assert.False(multiTag.HasTag("Typo"));
        Assert.Null(MultiTag.FindGameObjectWithTag("Typo"));
        multiTag.ClearAllTags();
        Assert.Empty(multiTag.GetTags());
        Assert.Contains("Warning: Tag 'Crate' already exists in object Box!", log);
        Assert.Contains("Warning: Attempting to add empty or null tag!", log);
        Assert.Contains("Warning: Tag 'Nothing' does not exist in object Box!", log);
        Assert.Contains("Warning: Detected tag 'Typo' is not in any declared tags! Possible typo or undefined tag.", log);

        // After ClearAllTags, adding Loot again gives one tag, and the print reports that count.
        multiTag.AddTag("Loot");
        multiTag.PrintCurrentObjectTags();
        multiTag.PrintAllDeclaredTags();
        Assert.Contains("Number of tags on object Box: 1", log);
        Assert.Contains(log, line => line.StartsWith("Current number of declared tags in system: "));
    }

    [Fact]
    public void CsvReadsQuotedFieldsAndWritesThemBack()
    {
        // Worked parse: the header row and the blank line are left out. "Hi, ""you""" is quoted,
        // so it keeps its comma, and each doubled quote becomes one. In the unquoted a"b" the
        // quotes are dropped, giving ab, and the trailing comma adds an empty third field. The
        // quoted field for Cy keeps its newline.
        var rows = CSVHelper.ReadFromText("name,text\n\nBob,\"Hi, \"\"you\"\"\"\nAnn,a\"b\",\nCy,\"two\nlines\"\n");
        Assert.Equal(new[] { new List<string> { "Bob", "Hi, \"you\"" }, new List<string> { "Ann", "ab", "" }, new List<string> { "Cy", "two\nlines" } }, rows);

        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // Write puts the header first. Read drops it by default and keeps it as row 0 when passed
        // false, so the round trip returns the same rows. Reading a deleted file throws, and empty
        // text gives no rows.
        CSVHelper.Write(file, rows, new List<string> { "name", "text" });
        Assert.Equal(rows, CSVHelper.Read(file));
        Assert.Equal(new List<string> { "name", "text" }, CSVHelper.Read(file, false)[0]);
        File.Delete(file);
        Assert.Throws<FileNotFoundException>(() => CSVHelper.Read(file));
        Assert.Empty(CSVHelper.ReadFromText(""));
    }

    [Fact]
    public void LocalizedTextComesFromTheManagerElseTheFirstNonEmptyString()
    {
        var text = new LocalizedString { id = "greeting" };
        text.strings.Add(new LocalizedString.LocalizedStringItem { language = "en", value = "" });
        text.strings.Add(new LocalizedString.LocalizedStringItem { language = "zh", value = "你好" });
        text.strings.Add(new LocalizedString.LocalizedStringItem { language = "fr", value = "Bonjour" });
        // With no manager, str takes the first non-empty value, skipping the empty en entry. With
        // no strings at all, it reads "Text Lost: " followed by the id.
        Assert.Equal("你好", text.str);
        Assert.Equal("Text Lost: empty", new LocalizedString { id = "empty" }.str);

        // With a manager present, its language decides: fr gives Bonjour, while en, whose value is
        // empty, gives Text Lost with no fallback. Once the manager is destroyed and a frame has
        // run, the first-non-empty rule applies again.
        var manager = new GameObject("Localize").AddComponent<EasyLocalizeManager>();
        manager.language = "fr";
        Assert.Equal("Bonjour", text.str);
        manager.language = "en";
        Assert.Equal("Text Lost: greeting", text.str);

        Object.Destroy(manager.gameObject);
        Engine.RunFrame();
        Assert.Equal("你好", text.str);
    }

    [Fact]
    public void EachSpriteGetsItsOwnSeedsOnAwakeAndAgainOnEnable()
    {
        Play("Level 1");
        // Each renderer carries three seeds in its property block, so 15 renderers give 45 values.
        // All of them lie in 0 to 1000 and all differ, and turning one object off and on again
        // gives it new seeds.
        int[] ids = { Shader.PropertyToID("_SeedA"), Shader.PropertyToID("_SeedB"), Shader.PropertyToID("_SeedC") };
        float[] Seeds(SpriteRenderer renderer)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return ids.Select(block.GetFloat).ToArray();
        }
        var renderers = Object.FindObjectsOfType<SpriteJitterSeedSetter>().Select(s => s.GetComponent<SpriteRenderer>()).ToArray();
        Assert.Equal(15, renderers.Length);
        var seeds = renderers.SelectMany(Seeds).ToArray();
        Assert.All(seeds, s => Assert.InRange(s, 0f, 1000f));
        Assert.Equal(seeds.Length, seeds.Distinct().Count());

        var first = Seeds(renderers[0]);
        renderers[0].gameObject.SetActive(false);
        renderers[0].gameObject.SetActive(true);
        Assert.NotEqual(first, Seeds(renderers[0]));
    }
}
