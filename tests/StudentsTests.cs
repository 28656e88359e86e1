/*
 * Tests the students list, with its grade and group filters, revealed passwords and deletion, and
 * the resources list with its categories, grades and links. Each test opens a World on the
 * matching scene, often editing the served data first. It builds the list component, its prefab
 * and its child objects by hand, then waits with Settle for the loading overlay to go before
 * reading rows. Rows are the content holder's children other than the placeholder named empty, and
 * their labels are read by child path.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Lean.Gui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EventSystems.Pointer;
using static UnityEngine.PlayerPrefs;
using static World;
using static Xunit.Assert;
using static Start;

public class StudentsTests
{
    // Helpers shared with CompetitionTests.
    internal const string K = GameUtility.PlayerPrefKeyGlobal;
    internal static string Tmp(Transform t, string path) => t.Find(path).GetComponent<TMPro.TextMeshProUGUI>().text;
    /// <summary>
    /// Skips the placeholder named empty, so an empty list yields no rows.
    /// </summary>
    internal static Transform[] Rows(Transform content) => content.Cast<Transform>().Where(t => t.name != "empty").ToArray();
    internal static void Tap(Component c, string path = null) => Click((path == null ? c.transform : c.transform.Find(path)).gameObject);
    internal static void Tap(string path) => Click(GameObject.Find(path));
    internal static bool Shown(Transform t, string path) => t.Find(path).gameObject.activeSelf;
    internal static bool On(Component c) => c.GetComponent<LeanToggle>().On;
    static string[] Names(Transform content) => Rows(content).Select(r => Tmp(r, "Name")).ToArray();

    /// <summary>
    /// Creates a prefab carrying component T plus one text label child per given name, which Tmp
    /// later reads by that name.
    /// </summary>
    internal static GameObject Prefab<T>(string name, params string[] labels)
    {
        var prefab = Engine.Prefab(name, typeof(T));
        foreach (var label in labels) Label(label, prefab.transform);
        return prefab;
    }

    /// <summary>
    /// On is set before the persistent listeners are added. OnOn calls the named method on target
    /// with arg, and OnOff is wired only when a name is given.
    /// </summary>
    internal static LeanToggle Toggle(string name, Transform parent, Component target, string on, string off, object arg = null, bool isOn = false)
    {
        var toggle = Ui<LeanToggle>(name, parent);
        toggle.On = isOn;
        toggle.OnOn.AddPersistentListener(target, on, arg);
        if (off != null) toggle.OnOff.AddPersistentListener(target, off);
        return toggle;
    }

    // Another device deletes the student meanwhile.
    internal static void DeleteElsewhere(int id)
    {
        // Posts the deletion straight to the API and runs two frames, without checking the
        // response.
        GameManager.Instance.StartCoroutine(GameManager.Instance.lormelinApi.PostData("delete_student/" + id, _ => { }));
        Engine.Frames(2);
    }

    // grade_1 on as saved in the scene; the delete modal is shared by the rows.
    static StudentsListScript Students()
    {
        StudentsListScript list = null;
        Engine.Build(() =>
        {
            list = Ui<StudentsListScript>("Students");
            list.gradesContainer = Ui("Grades").transform;
            // Each grade toggle calls UpdateGrade with its own number when turned on.
            for (var g = 1; g <= 3; g++) Toggle("grade_" + g, list.gradesContainer, list, "UpdateGrade", null, g, g == 1);
            list.contentHolder = Ui("Content").transform;
            Ui("empty", list.contentHolder, false);
            // The row prefab has four labels plus ShowPassword and Delete buttons.
            var row = list.studentPrefab = Prefab<StudentElement>("Student", "Name", "Class", "Username", "Password");
            Ui<LeanButton>("ShowPassword", row.transform);
            Ui<LeanButton>("Delete", row.transform);
            var panel = Ui("Panel", Ui<LeanWindow>("Modal (Delete)").transform).transform;
            Ui<Text>("StudentName", panel);
            Ui<LeanButton>("Yes", panel);
        });
        Settle();
        return list;
    }

    [Fact]
    public void StudentsListWithPasswordOnDemand()
    {
        using var world = new World("StudentsListScene", data => data["students"]["2"]["2"] = new JsonArray());
        var list = Students();
        var content = list.contentHolder;
        // grade_3 no longer exists after setup, while grade_1 stays on. Unity's bool conversion
        // turns a missing object into false.
        False(GameObject.Find("Grades/grade_3"));
        True(On(list.gradesContainer.Find("grade_1")));
        Equal(new[] { "Léa Petit", "Hugo Moreau" }, Names(content));
        var row = Rows(content)[1];
        // Passwords stay masked as eight asterisks until ShowPassword, which toggles between the
        // mask and the real value.
        Equal(new[] { "CP A", "hugo.moreau", "********" }, new[] { "Class", "Username", "Password" }.Select(p => Tmp(row, p)));
        Tap(row, "ShowPassword");
        Equal("lune34", Tmp(row, "Password"));
        Tap(row, "ShowPassword");
        Equal("********", Tmp(row, "Password"));

        Tap("Grades/grade_2");
        Settle();
        Equal(new[] { "Inès Robert", "Noah Simon" }, Names(content));
        // Choosing a grade stores it as activeGrade, which is why the reload below shows grade 2's
        // students again.
        Equal(2, GetInt(K + "activeGrade"));
        False(Shown(content, "empty"));
        // Group 2 of grade 2 was emptied in the data, so no rows remain and the placeholder shows.
        list.UpdateGroup(2);
        Settle();
        Empty(Rows(content));
        True(Shown(content, "empty"));

        GameManager.ReloadScene();
        Engine.Frame();
        Equal(new[] { "Inès Robert", "Noah Simon" }, Names(Students().contentHolder));
    }

    [Fact]
    public void YesDeletesOnlyTheLastNamedStudent()
    {
        using var world = new World("StudentsListScene");
        var content = Students().contentHolder;
        var modal = GameObject.Find("Modal (Delete)").transform;
        // Both Delete taps fill the one shared modal. Only the last name stays, and Yes deletes
        // only that student.
        Tap(Rows(content)[0], "Delete");
        Tap(Rows(content)[1], "Delete");
        True(On(modal));
        Equal("Hugo Moreau", modal.Find("Panel/StudentName").GetComponent<Text>().text);
        Tap(modal, "Panel/Yes");
        Settle();
        Equal("L'élève a été supprimé avec succès.", Notice);
        False(On(modal));
        Equal(new[] { "Léa Petit" }, Names(content));

        // Once student 101 is removed through the API directly, deleting the remaining row fails
        // with an error notice and the row stays listed.
        DeleteElsewhere(101);
        Tap(Rows(content)[0], "Delete");
        Tap(modal, "Panel/Yes");
        Settle();
        Equal("Une erreur s'est produite lors de la suppression de l'élève.", Notice);
        Single(Rows(content));
    }

    [Fact]
    public void ResourcesShowAndOpenTheirLink()
    {
        // The edits leave grade 3 of category 2 with no resources, as asserted at the end.
        using var world = new World("ResourcesScene", data =>
        {
            data["resources"]["2"]["2"][0]["grade"] = "9550293";
            data["resources"]["2"]["3"] = new JsonArray();
        });
        ResourcesListScript list = null;
        Engine.Build(() =>
        {
            list = Ui<ResourcesListScript>("Resources");
            list.contentHolder = Ui("Content").transform;
            list.emptyElement = Ui("Empty", null, false);
            // Clicking calls UpdateCategory(2) on the list, then UpdateActiveCategory; afterwards
            // activeCategory reads 2.
            var button = Button("Category2", null, list, "UpdateCategory", 2);
            var category = button.gameObject.AddComponent<ResourceCategoryBtn>();
            category.categoryNumber = 2;
            button.OnClick.AddPersistentListener(category, "UpdateActiveCategory");
            list.resourcePrefab = Engine.Prefab("Resource", typeof(ResourceButton), typeof(LeanButton));
            var cap = Ui<Image>("Cap", list.resourcePrefab.transform).transform;
            Label("Text", cap);
            Ui<Image>("Image", cap);
        });
        Settle();
        Engine.Frames(5);
        Transform Tile() => Rows(list.contentHolder).Single();
        Color Cap() => Tile().Find("Cap").GetComponent<Image>().color;
        Equal("Guide CP", Tmp(Tile(), "Cap/Text"));
        Equal(GameUtility.LevelsColors[0], Cap());
        Equal(8, Tile().Find("Cap/Image").GetComponent<Image>().sprite.texture.width);
        // Tapping a tile stores its id as resourceId and opens its link exactly once.
        Tap(Tile());
        Equal("1", GetString(K + "resourceId"));
        Equal("https://docs.example/guide-cp.pdf", Engine.OpenedUrls.Single());

        Tap("Category2");
        Settle();
        Equal(2, GetInt(K + "activeCategory"));
        Equal("Fiche CP", Tmp(Tile(), "Cap/Text"));
        // Grade 2 shows its own resource with cap colour LevelsColors[8]. Grade 3 shows the empty
        // element instead of any tile.
        list.UpdateGrade(2);
        Settle();
        Equal("Fiche CE1", Tmp(Tile(), "Cap/Text"));
        Equal(GameUtility.LevelsColors[8], Cap());
        False(list.emptyElement.activeSelf);
        list.UpdateGrade(3);
        Settle();
        Empty(Rows(list.contentHolder));
        True(list.emptyElement.activeSelf);
    }
}
