/*
 * Tests a web page end to end by running the whole site as a separate process and talking to it
 * over HTTP. Site starts run.sh with tests/data.sql, waits until Default.aspx answers, gathers the
 * process's standard output and error, and kills the process tree on disposal. PageTests share one
 * Site and either fetch the page or post its form back through PostBack. Grid turns the returned
 * HTML table into strings that the assertions compare against expected rows, months and cell
 * colours.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WFT.Tests;

// Starts ./run.sh with tests/data.sql once for these tests, waits for the page and ends it afterwards.
public sealed class Site : IDisposable
{
    public readonly HttpClient Http = new() { BaseAddress = new Uri("http://127.0.0.1:8080/") };
    readonly StringBuilder output = new();
    readonly Process run;

    public Site()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "run.sh"))) root = Path.GetDirectoryName(root);
        run = new Process { StartInfo = new("bash", ["run.sh", "tests/data.sql"]) { WorkingDirectory = root, RedirectStandardOutput = true, RedirectStandardError = true } };
        run.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        run.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        run.Start();
        run.BeginOutputReadLine();
        run.BeginErrorReadLine();
        // Polls once a second for up to five minutes, and fails at once if the script exits,
        // putting its output in the failure message.
        for (var until = DateTime.Now.AddMinutes(5); ; Thread.Sleep(1000))
        {
            Assert.False(run.HasExited, Output);
            // While the server is still starting, connection errors come out of .Result as
            // AggregateException and are ignored; a non-success status also keeps the loop
            // waiting.
            try { if (Http.GetAsync("Default.aspx").Result.IsSuccessStatusCode) break; } catch (AggregateException) { }
            Assert.True(DateTime.Now < until, "the page did not open: " + Output);
        }
    }

    public string Output { get { lock (output) return output.ToString(); } }

    // Opens the page, then posts its form back as a browser does, with the fields given.
    public async Task<string> PostBack(params (string Name, string Value)[] fields)
    {
        var page = await Http.GetStringAsync("Default.aspx");
        // Copies every hidden input so the post-back carries the page's own state. The pattern
        // only matches attributes in the order type, name, id, value, and values are HTML-decoded
        // because the page encodes them.
        var form = Regex.Matches(page, "<input type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        // A given field overrides the hidden value of the same name or is added to the form.
        foreach (var (name, value) in fields) form[name] = value;
        return await (await Http.PostAsync("Default.aspx", new FormUrlEncodedContent(form))).Content.ReadAsStringAsync();
    }

    public void Dispose()
    {
        // Killing the whole tree also stops the server that run.sh started, not just bash.
        run.Kill(true);
        run.WaitForExit();
    }
}

/// <summary>
/// xUnit creates one Site for every test in this class, so all of them share one running server and
/// its output buffer.
/// </summary>
public class PageTests(Site site) : IClassFixture<Site>
{
    // Each grid row as its cells, each cell as "class/colour/tooltip/text".
    static List<string[]> Grid(string page) =>
        Regex.Matches(page, "<tr>(.*?)</tr>", RegexOptions.Singleline).Select(row =>
            Regex.Matches(row.Groups[1].Value, "<t[dh]([^>]*)>(.*?)</t[dh]>", RegexOptions.Singleline).Select(cell =>
                string.Join("/", new[] { "class", "background-color:", "title" }.Select(a => Regex.Match(cell.Groups[1].Value, a + "=?\"?([^\";]*)").Groups[1].Value))
                + "/" + WebUtility.HtmlDecode(cell.Groups[2].Value)).ToArray()).ToList();

    /// <summary>
    /// Posts the month box, the pattern and the Refresh button by name. The default of 11-2026 is
    /// the month the grid assertions below expect rows for.
    /// </summary>
    Task<string> Refresh(string pattern, string month = "11-2026") => site.PostBack(("dpMonthYear", month), ("CRPattern", pattern), ("btnRefresh", "Refresh"));

    [Fact]
    public async Task OpeningThePageFillsInTheCurrentMonth()
    {
        Assert.Contains($"value=\"{DateTime.Now:MM-yyyy}\" name=\"dpMonthYear\"", await site.Http.GetStringAsync("Default.aspx"));
    }

    [Fact]
    public async Task TheLinkWritesToTheServerOutput()
    {
        await site.PostBack(("__EVENTTARGET", "ln"));
        // Output arrives asynchronously through the event handlers, so this waits up to 50 × 100
        // ms = 5 s for it to appear.
        for (int i = 0; i < 50 && !site.Output.Contains("AAA"); i++) await Task.Delay(100);
        // AppendLine ends each line with Environment.NewLine, which is "\n" on Linux, so this
        // requires AAA to end a whole line.
        Assert.Contains("AAA\n", site.Output);
    }

    [Fact]
    public async Task RefreshShowsOneRowPerFlowAndSectionWithTheDaysOfThatMonth()
    {
        var page = await Refresh("CR-%");
        Assert.Contains("value=\"11-2026\" name=\"dpMonthYear\"", page);
        var grid = Grid(page);
        // Three rows are a header and two data rows. Three leading columns come before the days,
        // so day d sits at index 2 + d, for example day 31 at 33.
        Assert.Equal(3, grid.Count);
        Assert.Equal(["///1", "///31"], new[] { grid[0][3], grid[0][33] });
        Assert.Equal(["///Checkout", "///CR-1001", "///Payment"], grid[1][..3]);
        Assert.Equal(["///Login", "///CR-1002", "///Form"], grid[2][..3]);
        foreach (var row in grid.Skip(1))
            Assert.Equal([1, 2, 3, 4, 5], Enumerable.Range(1, 31).Where(day => row[2 + day] != "///\u00A0"));
    }

    [Fact]
    public async Task RefreshWithNoMatchShowsNoResults()
    {
        var page = await Refresh("");
        Assert.Contains("No results for November 2026", page);
        // With no matching rows, no table is rendered at all, only the message.
        Assert.DoesNotContain("<table", page);
    }

    [Fact]
    public async Task RefreshTakesAMonthWithoutItsLeadingZeroAndAsksAgainForOtherText()
    {
        // "3-2026" is accepted as March, while text that is not a valid month in the form MM-yyyy
        // is refused.
        Assert.Contains("No results for March 2026", await Refresh("CR-%", "3-2026"));
        foreach (var month in new[] { "abc", "00-2026", " " })
            Assert.Contains("Enter the month as MM-yyyy", await Refresh("CR-%", month));
    }

    [Fact]
    public async Task DayCellsCarryTheColourMarkAndReportOfTheirStatus()
    {
        var grid = Grid(await Refresh("CR-%"));
        var cases = new[]
        {
            (1, 1, "imageReport/Bisque/image report/\u00AD\u00AD\u00A9"), // 100
            (1, 2, "badReport/DarkSalmon/unknown diff/?"), // 1
            (1, 3, "badReport/DarkSalmon/broken page/X"), // 13
            (1, 4, "badReport/Khaki/info note/i"), // 37
            (1, 5, "badReport/Khaki/content change/c"), // 87
            (2, 1, "badReport/CornflowerBlue/layout shift/ "), // 107
            (2, 2, "badReport/PaleGreen/approved/?"), // 207
            (2, 3, "imageReport/PaleGreen/no change/ "), // 0
            (2, 4, "///5"), // another status: looked up as 2, which has no report
            (2, 5, "///-1"), // a negative status
        };
        // Each case gives a grid row, a day and the expected "class/colour/tooltip/text" string,
        // and the day is read from column 2 + day.
        foreach (var (row, day, cell) in cases) Assert.Equal(cell, grid[row][2 + day]);
    }
}
