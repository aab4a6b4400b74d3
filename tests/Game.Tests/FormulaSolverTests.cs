using Xunit;

public class FormulaSolverTests
{
    [Fact]
    public void PlanetHeightFormulaWithVariablesAndFunctions()
    {
        var f = FormulaSolver.process("h = Perlin(0.05) * 10; r = clamp(h, 2, 8); max(r, 3) + min(2 ^ 2, 5) * 2 - 6 / 3 + clamp01(h - 9.5)", false);
        Assert.True(f.isValid, f.error);
        float h = 10f * Perlin(0.3f, 1.7f, 2.9f);
        float r = System.Math.Min(System.Math.Max(h, 2f), 8f);
        float expected = System.Math.Max(r, 3f) + 8f - 2f + UnityEngine.Mathf.Clamp01(h - 9.5f);
        float first = f.execute(6f, 34f, 58f);
        Assert.Equal(expected, first, 4);
        Assert.Equal(first, f.execute(6f, 34f, 58f));
        Assert.InRange(f.execute(100f, -3f, 7f), 3f + 8f - 2f, 8f + 8f - 2f + 1f);
    }

    // the formula's Perlin: three 2D noise planes, scaled into 0..1
    static float Perlin(float x, float y, float z)
    {
        float r = (UnityEngine.Mathf.PerlinNoise(x, y) + UnityEngine.Mathf.PerlinNoise(y, z) + UnityEngine.Mathf.PerlinNoise(z, x)) * 0.4662f - 0.14f;
        return UnityEngine.Mathf.Clamp01(r);
    }

    [Fact]
    public void LiteralsFoldToTheirValue()
    {
        Assert.Equal(7f, FormulaSolver.process("(2 * 3) + (2 - 1)", false).execute(0, 0, 0));
        Assert.Equal(-4f, FormulaSolver.process("a = 3; -a - 1", false).execute(0, 0, 0));
    }

    [Fact]
    public void MinusDivisionModuloAndNegatedPerlinKeepTheirOrder()
    {
        foreach (var (formula, expected) in new[] { ("a = 6; a - 2 + 3", 7f), ("a = 6; a - 2 - 3", 1f), ("a = 6; a * 3 - 4 / 2 + 1", 17f),
            ("a = 6; a / 3 * 2", 4f), ("10 % 4", 2f), ("a = 6; a * 7 % 4", 2f), ("a = 2; 8 / -a", -4f), ("a = 2; 2 ^ -a", 0.25f),
            ("a = 3; -a ^ 2", -9f), ("-(1 + 2) * 2", -6f), ("a = 2; 7 - -clamp01(a) * 3", 10f) })
            Assert.Equal(expected, FormulaSolver.process(formula, false).execute(0, 0, 0));
        Assert.Equal(-Perlin(0.6f, 3.4f, 5.8f), FormulaSolver.process("-Perlin(2)", false).execute(0.3f, 1.7f, 2.9f), 5);
    }

    [Theory]
    [InlineData("x + 1", "Can't use a variable(x) without/before definition")]
    [InlineData("a = 2", "Last instruction has to return a value, not asign a variable.")]
    [InlineData("min(1)", "Operation min( should have 2 parameters but found 1")]
    [InlineData("(1 + 2", "Invalid bracket count, ( and ) should have the same count.")]
    [InlineData("1 + # 2", "Unrecognized character:# at location:4")]
    public void InvalidFormulaGivesItsError(string formula, string error)
    {
        var f = FormulaSolver.process(formula, false);
        Assert.False(f.isValid);
        Assert.Equal(error, f.error.Trim());
    }
}
