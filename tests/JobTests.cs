/*
 * Each test sends key-ins and clicks to the stub host's Execute, one string per call, and compares
 * the printed status changes and added elements with the expected text. The constructor loads the
 * add-in before every test, and Run clears any active tool before capturing output.
 */
using System.Globalization;
using Bentley.MstnPlatformNET;
using Xunit;

public class JobTests
{
    public JobTests()
    {
        // Invariant culture makes double.Parse and the printed points use "." as the decimal
        // point.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Host.Execute("mdl load " + AppContext.BaseDirectory + "Addin.dll");
    }

    // What the host prints for the lines after a reset; each test keeps to its own part of the model.
    static string Run(params string[] lines)
    {
        Host.Execute("reset");
        var output = new StringWriter();
        Console.SetOut(output);
        Array.ForEach(lines, Host.Execute);
        return output.ToString();
    }

    [Fact]
    public void KeyinInstallsTheTool()
    {
        AccuSnap.SnapEnabled = AccuDraw.Active = false;
        Assert.Equal("测试 / 选择元素\n", Run("Addin CreateDim"));
        Assert.True(AccuSnap.SnapEnabled && AccuDraw.Active);
    }

    [Theory]
    [InlineData("linestring 0,200,0 30,200,0 30,210,0", "35,205,0", "0.875_35")]
    [InlineData("shape 0,300,0 10,300,0 10,310,0 0,310,0", "-5,302,0", "0.95_38")]
    [InlineData("line 0,400,0 40,400,30", "10,405,20", "0.25_12.5")]
    public void SecondClickPlacesTheLabel(string element, string place, string label)
    {
        // First row: the line string is 40 long, and 35,205 is nearest 30,205, which lies 35 along
        // it, so 35/40 = 0.875; the third line is 50 long in 3D, so a quarter of it is 12.5.
        Assert.Equal($"added {element}\n测试 / 选择元素\n测试 / 点击标注位置\n / \nadded text {label} at {place}\n",
            Run(element, "Addin CreateDim", "xy=" + element.Split(' ')[1], "xy=" + place));
    }

    [Fact]
    public void MistakesPlaceNoLabel()
    {
        Run("line 0,500,0 40,500,0", "Addin CreateDim", "xy=0,500,0", "xy=10,510,0");
        Assert.Equal("测试 / 选择元素\n测试 / 点击标注位置\n / \n测试 / 选择元素\n / \n",
            Run("Addin CreateDim", "xy=0,-1000,0", "xy=10,510,0", "xy=20,520,0", "Addin CreateDim", "reset"));
    }
}
