/*
 * Compiles a text formula of semicolon-separated statements into a flat, children-first array of
 * Operation nodes, and evaluates that array at a point (x, y, z). process splits the text into
 * statements, gives each assigned name a slot, compiles each right side with processinstruction
 * and appends a store node after each assignment. processinstruction rewrites min/max/clamp calls,
 * tokenizes the text and rewrites unary minus. It then checks token order, folds constants, and
 * repeatedly collapses the deepest bracket group by precedence into a tree, which it simplifies
 * and flattens. LoadedFormula.execute runs the array in order, so every node finds its children's
 * results already computed in that pass.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FormulaSolver
{
    /// <summary>
    /// Sums three 2D noise samples taken on the xy, yz and zx planes, scales the sum by 0.4662,
    /// shifts it down by 0.14 and clamps the result to 0..1. For example, three samples of 0.5 give
    /// 1.5 * 0.4662 - 0.14 = 0.5593.
    /// </summary>
    static float Perlin(float x, float y, float z)
    {
        float result = (Mathf.PerlinNoise(x, y) + Mathf.PerlinNoise(y, z) + Mathf.PerlinNoise(z, x)) * 0.4662f - 0.14f;
        if (result < 0) return 0;
        if (result > 1) return 1;
        return result;
    }
    /// <summary>
    /// Ridge variant: the same scaled sum is shifted by 0.64, and its distance d from zero becomes
    /// 1 - 2d. The output peaks at 1 where the scaled sum is exactly 0.64 and is 0 once d exceeds
    /// 0.5. Three samples of 0.5 give d = 0.0593 and a result of 0.8814.
    /// </summary>
    static float PerlinAbs(float x, float y, float z)
    {
        float resultabs = (Mathf.PerlinNoise(x, y) + Mathf.PerlinNoise(y, z) + Mathf.PerlinNoise(z, x)) * 0.4662f - 0.64f;
        if (resultabs < 0) resultabs = -resultabs;
        if (resultabs > 0.5f) return 0;
        return 1 - resultabs * 2;
    }
    /// <summary>
    /// For each token type, lists the token types allowed to follow it; processinstruction rejects
    /// any adjacent pair not listed here. Function words (P, A, c, n) may only be followed by '(',
    /// so a function always takes a bracketed argument. m and M need an operand or bracket next.
    /// </summary>
    static Dictionary<char, char[]> validsequences = new Dictionary<char, char[]>{
        {'+', new char[] { '(','C','L','P','A','c','n'}},
        {'-', new char[] { '(','C', 'L','P','A','c','n'}},
        {'*', new char[] { '(','C', 'L','P','A','c','n'}},
        {'/', new char[] { '(','C', 'L','P','A','c','n'}},
        {'%', new char[] { '(','C','L','P','A','c','n'}},
        {'^', new char[] { '(','C', 'L','P','A','c','n'}},
        {'(', new char[] { '(','C', 'L','P','A','c','n','-'}},
        {'C', new char[] { '+', '-', '*', '/','%', '^', 'm', 'M', ')'}},
        {'L', new char[] { '+', '-', '*', '/', '%', '^','m', 'M', ')'}},
        {')', new char[] { '+', '-', '*', '/', '%', '^', 'm', 'M',')'}},
        {'m', new char[] { '(','C', 'L'}},
        {'M', new char[] { '(','C', 'L'}},
        {'P', new char[] { '('}},
        {'A', new char[] { '('}},
        {'c', new char[] { '('}},
        {'n', new char[] { '('}},
    };

    /// <summary>
    /// Compiles the whole formula. On any problem it returns an invalid LoadedFormula holding the
    /// message, plus the step log when printsteps is set. Only the last statement yields the
    /// returned value. Earlier statements matter only if they assign a variable, and earlier
    /// statements without '=' are skipped without being parsed.
    /// </summary>
    public static LoadedFormula process(string _formula, bool printsteps)
    {
        bool optimize = true;
        // Tabs and newlines become spaces and runs of spaces are shortened before splitting on
        // ';'. A trailing ';' leaves an empty last statement, which later fails with "Missing
        // formula".
        string[] individualoperations = _formula.Replace("\t"," ").Replace("\n", " ").Replace("  ", " ").Replace("  ", " ").Split(';');
        List<Operation> instructions = new List<Operation>();
        // Slot 0 is a placeholder, so a slot of 0 can mean "no assignment" and real variables
        // start at slot 1. The count including slot 0 sizes the runtime variables array.
        List<string> variables = new List<string>(); variables.Add("");
        List<string> toprint = printsteps ? new List<string>() : null;

        string error=null;
        for (int irx = 0; irx < individualoperations.Length; irx++)
        {
            int srcvariableslot = 0;
            // The final statement must be a bare expression; its root node ends up last in the
            // instruction array and is what execute returns.
            if (irx == individualoperations.Length - 1)// no need to asign to variables on last instruction due to speed reasons
            {
                if (individualoperations[irx].Contains("="))
                {
                    return new LoadedFormula("Last instruction has to return a value, not asign a variable.\n" + (printsteps ? string.Join("\n", toprint):""));
                }
            } else if (!individualoperations[irx].Contains("="))
            {
                continue;
            } else
            {
                // Exactly one '=' is allowed. The right side replaces the statement text so that
                // only the expression gets compiled, and the left side becomes the variable name.
                string[] bothsides = individualoperations[irx].Split('=');
                if (bothsides.Length > 2)
                {
                    return new LoadedFormula("Last instruction has to return a value, not asign a variable.\n" + (printsteps ? string.Join("\n", toprint) : ""));
                }

                individualoperations[irx] = bothsides[1];
                string newvariablevalue = bothsides[0].Trim();
                if (newvariablevalue.Length < 1)
                {
                    return new LoadedFormula("Invalid variable name:" + individualoperations[irx] + "\n" + (printsteps ? string.Join("\n", toprint) : ""));
                }
                // Names follow identifier rules: the first character is an underscore or ASCII
                // letter, and later characters may also be digits. So "x1" passes and "1x" is
                // rejected.
                if (newvariablevalue[0] != '_' && (newvariablevalue[0] < 'A' || newvariablevalue[0] > 'Z') && (newvariablevalue[0] < 'a' || newvariablevalue[0] > 'z'))
                {
                    return new LoadedFormula("Invalid variable name :" + individualoperations[irx] + "\n" + (printsteps ? string.Join("\n", toprint) : ""));
                }
                foreach (char ch in newvariablevalue) if (ch != '_' && (ch < 'A' || ch > 'Z') && (ch < 'a' || ch > 'z') && (ch < '0' || ch > '9'))
                    {
                        return new LoadedFormula("Invalid variable name  :" + individualoperations[irx] + "\n" + (printsteps ? string.Join("\n", toprint) : ""));
                    }
                // Words the tokenizer turns into function tokens cannot be assigned, because a
                // later use of such a name would never reach the variable lookup.
                if (newvariablevalue == "clampminus10" || newvariablevalue == "clamp01" ||
                    newvariablevalue == "min" || newvariablevalue == "max" ||
                    newvariablevalue == "PerlinAbs" || newvariablevalue == "Perlin")
                {
                    return new LoadedFormula("Invalid variable name  :" + (newvariablevalue) + " (illegal names: c C L S M m A P) " + individualoperations[irx] + "\n" + (printsteps ? string.Join("\n", toprint) : ""));
                }

                // A name assigned again reuses its slot, so later statements overwrite the same
                // variable.
                for (int ix = 1; ix < variables.Count; ix++)
                {
                    if (variables[ix] == newvariablevalue)
                    {
                        srcvariableslot = ix;
                        break;
                    }
                }
                // A new name is registered before its right side is compiled, so a = a + 1 passes
                // the lookup. That load reads the slot as it stands: 0 on the first execute, and
                // afterwards whatever the previous execute stored, since the variables array lives
                // as long as the LoadedFormula.
                if (srcvariableslot == 0)
                {
                    variables.Add(newvariablevalue);
                    srcvariableslot = variables.Count - 1;
                    if (printsteps) { toprint.Add("Registered variable:" + newvariablevalue + " to slot " + srcvariableslot); }
                }
            }
            if (printsteps) { toprint.Add("Procesing instruction :" + irx); }
            // Each statement is compiled on its own, but with the shared variables list, so it can
            // load any name registered so far.
            Operation[] ops = processinstruction(individualoperations[irx], toprint, optimize, out error, variables);
            if (error!=null && error.Length>0)
            {
                return new LoadedFormula(error + "\n" + (printsteps ? string.Join("\n", toprint) : ""));
            }
            foreach (var op in ops) 
            {
                instructions.Add(op);
            }
            // An assignment appends a store node whose right child is the statement's root, which
            // liniarizetree always puts last. Since the store follows that root in the array,
            // execute writes the variable only after the expression is computed and before any
            // later statement loads it.
            if (srcvariableslot > 0)
            {
                Operation operation = new Operation('S', srcvariableslot);
                operation.right = ops[ops.Length - 1];
                instructions.Add(operation);
            }
        }
        if (printsteps)
        {
            // When logging, counts the emitted nodes of each type and the total instruction count,
            // and adds both to the log printed below.
            Dictionary<char, int> histogram = new Dictionary<char, int>();
            foreach (var op in instructions)
            {
                if (histogram.ContainsKey(op.type)) { histogram[op.type]++; } else { histogram.Add(op.type, 1); }
            }
            string res = "";
            foreach (var pair in histogram) { res += "(" + pair.Key + ":" + pair.Value + ") "; }
            toprint.Add("HISTOGRAM:" + res);
            toprint.Add("INSTR. COUNT:" + instructions.Count);
        }
        if (printsteps)
        {
            Debug.Log(string.Join("\n", toprint));
        }
        // variables.Count includes the unused slot 0, so slot numbers index the runtime array
        // directly.
        return new LoadedFormula(instructions.ToArray(), variables.Count);
    }



    // Process a single instructions, do not process variables
    static Operation[] processinstruction(string _formula, List<string> toprint, bool optimize, out string error,List<string> variables)
    {
        // Returns the statement as a children-first node array whose last element is the root, or
        // null with error set. toprint is null when no step log is wanted, which is why every log
        // call checks it first.
        error = null;

        if (toprint!=null)toprint.Add("INITIAL:" + _formula);
        int itcount = 0;
        // Rewrites function-call syntax into infix operators before tokenizing. Each argument is
        // wrapped in brackets and placed into the template, so min(a,b+1) becomes (a)min (b+1) and
        // clamp(v,lo,hi) becomes ((v)max (lo))min (hi). The rewritten text no longer holds the
        // call name followed by '(', so each loop ends once no call is left. Nested calls are
        // picked up on later passes.
        foreach (var tp in new(string name, int paramcount, string replace)[] {
                ("min(", 2,"{0}min {1}"),
                ("max(", 2,"{0}max {1}"),
                ("clamp(", 3,"({0}max {1})min {2}") // clamp(v,a,b) -> max(a,min(v,b))
            })
        {
            while (itcount++ < 10000)
            {
                int ind = _formula.IndexOf(tp.name);
                if (ind < 0) { break; }
                char[] chars = _formula.ToCharArray();
                int lv = 0;
                List<string> parms = new List<string>();
                // Scans from just after the opening bracket and splits arguments at commas found
                // outside nested brackets. lv counts the nesting, and a ')' at level 0 ends the
                // call.
                int ix = ind + tp.name.Length;
                bool go = true;
                while (go && ix < chars.Length)
                {
                    int start = ix;
                    while (ix < chars.Length)
                    {
                        if ((chars[ix] == ')' || chars[ix] == ',') && lv == 0)
                        {
                            parms.Add(_formula.Substring(start, ix - start));
                            go = chars[ix] == ',';
                            ix++;
                            break;
                        }
                        else if (chars[ix] == '(') { lv++; } else if (chars[ix] == ')') { lv--; }
                        ix++;
                        if (ix == chars.Length) { error = $"Function brackets not closed after param {parms.Count + 1}"; return null; }
                    }
                }
                // A call with the wrong argument count is rejected; for example, clamp(v,1) finds
                // 2 parameters where 3 are needed.
                if (parms.Count != tp.paramcount) { error = "Operation " + tp.name + " should have " + tp.paramcount + " parameters but found " + parms.Count; return null; }
                string newpart = tp.replace;
                for (int px = 0; px < parms.Count; px++) { newpart = newpart.Replace($"{{{px}}}", $"({parms[px]})"); }
                string start1 = _formula.Substring(0, ind);
                string end1 = _formula.Substring(ix);
                if (toprint!=null)toprint.Add("REPLACED:" + start1 + " >>>> " + newpart + " <<<< " + end1 + "");
                _formula = start1 + newpart + end1;
                if (itcount>9500)
                {
                    error = "Overflow at preprocesor for formula solver.";
                    return null;
                }
            }
        }

        // Tokenizer: each number, sign or word becomes one Operation. Numbers become 'C'
        // constants, and names become function tokens or 'L' loads of an already registered slot.
        // A '-' is always its own token here, so negative literals are formed later. Under ASCII
        // encoding, non-ASCII characters arrive as '?' and are reported as unrecognized.
        byte[] fmla = System.Text.Encoding.ASCII.GetBytes(_formula);
        List<Operation> tree = new List<Operation>();
        // it continues from the preprocessing count, so preprocessing, tokenizing and reduction
        // all draw on the same 10000-step limit.
        int it = itcount;
        for (int ix = 0; ix < fmla.Length && it++ < 10000; ix++)
        {
            if (fmla[ix] >= '0' && fmla[ix] <= '9')
            {
                // lastdot stays true while reading the integer part; after the dot, each digit is
                // scaled by a shrinking dec. For 12.5, nr goes 1, then 12, then dec becomes 0.1
                // and adds 0.5 to give 12.5. A second dot is an error.
                bool lastdot = true; float dec = 1;
                float nr = fmla[ix] - '0';
                ix++;
                int ef = 10000;
                while (ix < fmla.Length && ef-- > 0)
                {
                    if (fmla[ix] == '.')
                    {
                        if (!lastdot) { error = "Can't have 2 dots in a float number."; return null; }
                        lastdot = false;
                    }
                    else if (fmla[ix] >= '0' && fmla[ix] <= '9')
                    {
                        if (lastdot) nr = nr * 10 + (fmla[ix] - '0'); else { dec = dec * 0.1f; nr += (fmla[ix] - '0') * dec; }
                    } else
                    {
                        // On any other character, ix is left on the number's last digit, or on a
                        // trailing f or d suffix, so the outer loop's ix++ resumes right after the
                        // literal. 2.5f is read as 2.5 with the f skipped.
                        if (fmla[ix]=='f'|| fmla[ix]=='d') ix++;
                        ix--; break;
                    }
                    ix++;
                }
                tree.Add(new Operation('C', nr));
                continue;
            }
            else if (fmla[ix] == ' ') { continue; }
            else if (fmla[ix] == '+') tree.Add(new Operation('+'));
            else if (fmla[ix] == '-') tree.Add(new Operation('-'));
            else if (fmla[ix] == '/') tree.Add(new Operation('/'));
            else if (fmla[ix] == '%') tree.Add(new Operation('%'));
            else if (fmla[ix] == '*') tree.Add(new Operation('*'));
            else if (fmla[ix] == '^') tree.Add(new Operation('^'));
            else if (fmla[ix] == '(') tree.Add(new Operation('('));
            else if (fmla[ix] == ')') tree.Add(new Operation(')'));
            else if (fmla[ix] == '_' || (fmla[ix] >= 'A' && fmla[ix] <= 'Z') || (fmla[ix] >= 'a' && fmla[ix] <= 'z'))
            {
                // Collects a run of identifier characters, then steps ix back onto its last
                // character so the outer ix++ does not skip the character that follows.
                int start = ix;
                ix++;
                for (; ix < fmla.Length; ix++) if (fmla[ix] != '_' && (fmla[ix] < 'A' || fmla[ix] > 'Z') && (fmla[ix] < 'a' || fmla[ix] > 'z') && (fmla[ix] < '0' || fmla[ix] > '9')) { break; }
                ix--;
                if (ix >= fmla.Length) ix = fmla.Length - 1;
                string content = _formula.Substring(start, ix - start + 1);
                // The min and max words produced by the call rewrite become the binary tokens m
                // and M here. The other four words become function tokens that need a bracketed
                // argument.
                if (content == "min") tree.Add(new Operation('m'));
                else if (content == "max") tree.Add(new Operation('M'));
                else if (content == "clamp01") tree.Add(new Operation('c'));
                else if (content == "clampminus10") tree.Add(new Operation('n'));
                else if (content == "Perlin") tree.Add(new Operation('P'));
                else if (content == "PerlinAbs") tree.Add(new Operation('A'));
                else
                {
                    // Any other name must already be in the variables list from slot 1 on; its
                    // slot number is stored in the load node.
                    bool found = false;
                    for (int ixv = 1; ixv < variables.Count; ixv++)
                    {
                        if (variables[ixv] == content)
                        {
                            tree.Add(new Operation('L', ixv));
                            found = true;
                            break;
                        }
                    }
                    if (!found) { error = "Can't use a variable(" + content + ") without/before definition"; return null; }
                }
            }
            else { error = "Unrecognized character:" + (char)fmla[ix] + " at location:" + ix; return null; }
        }

        if (tree.Count == 0) { error = "Missing formula"; return null; }

        // Token types after which a '-' is a sign rather than a subtraction; a '-' at the very
        // start is also a sign.
        char[] canstartnegative = { '+', '-', '*', '/', '%', '^', '(', 'm', 'M' };

        for (int ix = 0; ix < tree.Count - 1; ix++)
        {
            // A sign before a variable, function or bracket becomes an explicit product, so - x
            // turns into ( -1 * x ). The closing bracket goes after the whole operand, extended
            // over any ^ chain: -x^2 yields ( -1 * x ^ 2 ), where ^ is applied before the product.
            if (tree[ix].type == '-' && (tree[ix + 1].type == 'L' || tree[ix + 1].type == 'P' || tree[ix + 1].type == 'A' || tree[ix + 1].type == '(' || tree[ix + 1].type == 'c' || tree[ix + 1].type == 'n') && (ix == 0 || System.Array.IndexOf<char>(canstartnegative, tree[ix - 1].type) > -1))
            {
                if (toprint != null) toprint.Add("MERGED  " + tree[ix].ToString() + tree[ix + 1].ToString() + " to -1*" + tree[ix + 1].ToString());
                // operandend gives the index of the operand's last token; each following ^ pushes
                // the end over its exponent, stepping past a sign on that exponent.
                int end = operandend(tree, ix + 1);
                while (end + 2 < tree.Count && tree[end + 1].type == '^') end = operandend(tree, tree[end + 2].type == '-' ? end + 3 : end + 2);
                // The closing bracket is inserted first so the earlier indices stay valid. The '-'
                // is then replaced by '(' and followed by -1 and '*'. ix-- rechecks position ix,
                // which now holds '(' and is passed over.
                tree.Insert(end + 1, new Operation(')'));
                tree[ix] = new Operation('(');
                tree.Insert(ix + 1, new Operation('C', -1f));
                tree.Insert(ix + 2, new Operation('*'));
                ix--;
            }
        }
        // A sign directly before a number is folded into the constant: 2*-3 becomes 2 * -3 with
        // one token fewer. ix-- rechecks the position, which now holds that constant.
        for (int ix = 0; ix < tree.Count - 1; ix++)
        {
            if (tree[ix].type == '-' &&
                tree[ix + 1].type == 'C' &&
                (ix == 0 || System.Array.IndexOf<char>(canstartnegative, tree[ix - 1].type) > -1)
                ) {  
                if (toprint != null) toprint.Add("MERGED " + tree[ix].ToString() + tree[ix + 1].ToString() + " to -" + tree[ix + 1].ToString()); 
                tree[ix + 1].value *= -1; 
                tree.RemoveAt(ix); 
                ix--; 
            }
        }

        // Every adjacent pair is checked against validsequences. The last token is only checked as
        // the successor of the one before it.
        for (int ix = 0; ix < tree.Count - 1; ix++)
        {
            Operation op = tree[ix];
            if (!validsequences.ContainsKey(op.type)) { error = "Invalid operator validation:" + op.type; return null; }
            if (System.Array.IndexOf<char>(validsequences[op.type], tree[ix + 1].type) < 0) { error = "Invalid operator sequence:" + op.type + " " + tree[ix + 1].type; return null;  }
        }

        if (tree.Count == 0) { error = "Missing formula " + _formula; return null; }
        // A function word at the very end has no argument and is rejected here.
        if (tree[tree.Count - 1].type == 'A' || tree[tree.Count - 1].type == 'P' || tree[tree.Count - 1].type == 'n' || tree[tree.Count - 1].type == 'c') { error = "Missing parameters for function " + tree[tree.Count - 1].type; return null; }

        // optimize - merge x ops x : C ? C
        if (optimize)
        {
            if (toprint != null) toprint.Add("BEFORE initial OPTIMIZE: " + printstack(tree));
            char[] ignore = { '*', '/', '%', '+', '-' };
            // Folds constant pairs in the flat token list, but only where the neighbouring tokens
            // show that no stronger operation on either side could claim a constant. After each
            // fold the scan restarts from the beginning. For example, 2*3+x becomes 6+x, while
            // x/2*3 is left alone because its left neighbour is '/'.
            for (int ix = 1; ix < tree.Count - 1; ix++)
            {
                if (tree[ix - 1].type == 'C' && tree[ix + 1].type == 'C')
                {
                    if (tree[ix].type == '^')
                    {
                        // A power folds when its left neighbour is the start, '(' or a weaker
                        // operator, and its right neighbour is the end, ')', another ^ or a weaker
                        // operator. A ^ on the left blocks folding, so chains such as 2^3^2 fold
                        // from the left: 8^2 = 64.
                        if ((ix == 1 || tree[ix - 2].type == '(' || System.Array.IndexOf<char>(ignore, tree[ix - 2].type) > -1) &&
                        (ix == tree.Count - 2 || tree[ix + 2].type == ')' || tree[ix + 2].type == '^' || System.Array.IndexOf<char>(ignore, tree[ix + 2].type) > -1))
                        {
                            if (toprint != null) toprint.Add("INITIAL MERGE:" + tree[ix - 1].ToString() + " " + tree[ix].ToString() + " " + tree[ix + 1].ToString() + " to C");
                            tree[ix] = new Operation('C', Mathf.Pow(tree[ix - 1].value, tree[ix + 1].value));
                            tree.RemoveAt(ix + 1); tree.RemoveAt(ix - 1); ix = 0; continue;
                        }
                    } 
                    else if (tree[ix].type == '*' || tree[ix].type == '/' || tree[ix].type == '%')
                    {
                        // A product folds only when nothing binds its left constant more strongly:
                        // the start, '(', '+', '-', or a '*' (unless the current operator is '%').
                        // The right neighbour must not be ^, m or M, so 2*3^2 waits for the power.
                        if ((ix == 1 || tree[ix - 2].type == '(' || tree[ix - 2].type == '+' || tree[ix - 2].type == '-' || (tree[ix - 2].type == '*' && tree[ix].type != '%')) &&
                            (ix == tree.Count - 2 || tree[ix + 2].type == ')' || System.Array.IndexOf<char>(ignore, tree[ix + 2].type) > -1))
                        {
                            if (toprint != null) toprint.Add("INITIAL MERGE:" + tree[ix - 1].ToString() + " " + tree[ix].ToString() + " " + tree[ix + 1].ToString() + " to C");
                            if (tree[ix].type == '*') { tree[ix] = new Operation('C', tree[ix - 1].value * tree[ix + 1].value); }
                            else if (tree[ix].type == '/') { tree[ix] = new Operation('C', tree[ix - 1].value / tree[ix + 1].value); }
                            else { tree[ix] = new Operation('C', tree[ix - 1].value % tree[ix + 1].value); }
                            tree.RemoveAt(ix + 1); tree.RemoveAt(ix - 1); ix = 0; continue;
                        }
                    } 
                    else if (tree[ix].type == '-' || tree[ix].type == '+')
                    {
                        // A sum folds only after the start, '(' or '+', never after '-', since
                        // x-2+3 means (x-2)+3, not x-5. The right neighbour may only be the end,
                        // ')', '+' or '-', so no product can claim the right constant.
                        if (ix == 1 || tree[ix - 2].type == '(' || tree[ix - 2].type == '+')
                        {
                            if (ix == tree.Count - 2 || tree[ix + 2].type == ')' || tree[ix + 2].type == '+' || tree[ix + 2].type == '-')
                            {
                                if (toprint != null) toprint.Add("INITIAL MERGE:" + tree[ix - 1].ToString() + " " + tree[ix].ToString() + " " + tree[ix + 1].ToString() + " to C");
                                if (tree[ix].type == '+') { tree[ix] = new Operation('C', tree[ix - 1].value + tree[ix + 1].value); }
                                else { tree[ix] = new Operation('C', tree[ix - 1].value - tree[ix + 1].value); }
                                tree.RemoveAt(ix + 1); tree.RemoveAt(ix - 1); ix = 0; continue;
                            }
                        }
                    }
                }
            }

        }
        if (toprint != null) toprint.Add("AFTER initial OPTIMIZE: " + printstack(tree));


        // Gives each token its bracket nesting level. A '(' and its matching ')' get the same
        // level as their contents, so once its inner groups are collapsed, each bracket group
        // forms one run of equal depth. Tokens outside all brackets have depth 0.
        int depth = 0;
        foreach (var op in tree)
        {
            if (op.type == '(') { depth++; }
            op._depth = depth;
            if (op.type == ')') { depth--; }
        }
        if (depth != 0) { error = "Invalid bracket count, ( and ) should have the same count."; return null; }

        // Each pass takes the first run at the greatest depth, strips its brackets, attaches
        // function arguments and then binary operators in precedence order, until the run is one
        // solved node. That node's depth is then lowered by one so it joins the enclosing run. The
        // loop ends after a pass that handled depth 0.
        int maxdepth = 1;
        while (maxdepth > 0 && it++ < 10000)
        {
            if (toprint != null) toprint.Add("CURRENT:" + printstack(tree));

            maxdepth = -1;
            int maxdeptindex = 0;
            int maxdepthendindex = 0;
            bool found = false;
            // Finds the start and end of the first run at the highest depth. Any shallower token
            // clears found, so a later run at the same depth is left for a later pass.
            for (int ix = 0; ix < tree.Count; ix++)
            {
                Operation op = tree[ix];
                if (op._depth > maxdepth)
                {
                    maxdepth = op._depth;
                    maxdeptindex = ix;
                    found = true;
                }
                else if (found && op._depth == maxdepth)
                {
                    maxdepthendindex = ix;
                }
                else
                {
                    found = false;
                }
            }
            // The end bracket is removed first so maxdeptindex stays valid; the run then ends two
            // positions earlier.
            if (tree[maxdeptindex].type == '(' && tree[maxdepthendindex].type == ')')
            {
                tree.RemoveAt(maxdepthendindex);
                tree.RemoveAt(maxdeptindex);
                if (toprint != null) toprint.Add("REMOVED BRACKETS from " + maxdeptindex + " to " + maxdepthendindex + ":" + printstack(tree));
                maxdepthendindex -= 2;
            }

            // solve functions
            for (int ix = maxdeptindex; ix <= maxdepthendindex - 1 && it++ < 10000; ix++)
            {
                // A function word followed by a solved operand takes that operand as its right
                // child and a constant 1 as its left child. This gives the node two children,
                // which lets optimizerecursive fold clamp01 and clampminus10 of a constant.
                if (tree[ix].type == 'P' || tree[ix].type == 'A' || tree[ix].type == 'c' || tree[ix].type == 'n')
                {
                    if (!tree[ix]._issolved && tree[ix + 1]._issolved)
                    {
                        if (toprint != null) toprint.Add("SOLVING " + tree[ix].ToString() + " " + tree[ix + 1].ToString() + "     to   " + tree[ix].ToString());
                        tree[ix].left = new Operation('C', 1f); tree[ix].left._depth = tree[ix]._depth;
                        tree[ix].right = tree[ix + 1];
                        tree[ix]._issolved = true;
                        tree.RemoveAt(ix + 1);
                        maxdepthendindex--;
                    }
                }
            }
              
            // Operator groups are applied in precedence order: min/max first, then ^, then * / %,
            // then + -. Within a group the scan runs left to right, so x-y-z becomes (x-y)-z.
            foreach (var list in new[] { new char[] { 'm', 'M' }, new char[] { '^' }, new char[] { '*', '/', '%' }, new char[] { '+', '-' } })
            {
                for (int ix = maxdeptindex + 1; ix <= maxdepthendindex - 1 && it++ < 10000; ix++)
                {
                    foreach (char ch in list) { 
                        // An operator is combined only when both neighbours are finished operands;
                        // they move into the node as children and leave the list.
                        if (tree[ix].type == ch && tree[ix - 1]._issolved && tree[ix + 1]._issolved && !tree[ix]._issolved) {

                            if (toprint != null) toprint.Add("SOLVING " + tree[ix - 1].ToString() + " " + tree[ix].ToString() + " " + tree[ix + 1].ToString() + "     to   " + tree[ix].ToString());
                            tree[ix].left = tree[ix - 1];
                            tree[ix].right = tree[ix + 1];
                            tree[ix]._issolved = true;
                            // ix -= 1 together with the loop's ix++ lands on the token after the
                            // new node, which is the next operator to test.
                            tree.RemoveAt(ix + 1); tree.RemoveAt(ix - 1); ix -= 1;
                            maxdepthendindex -= 2;
                        } 
                    }
                }
            }


            // A fully reduced run is a single node, and lowering its depth makes it part of the
            // enclosing run for the next pass. If tokens remain, the statement cannot be reduced
            // and the compile fails.
            if (maxdeptindex == maxdepthendindex) tree[maxdeptindex]._depth--;
            else
            {
                if (toprint != null) UnityEngine.Debug.Log(string.Join("\n", toprint));
                error = "Failed to reduce brackets to one element.";
                return null;
            }
        }
        if (it>9500)
        {
            error = "Overflow at lexer for formula solver.";
            return null;
        }
        // The whole statement must have reduced to a single solved node, the root of its
        // expression tree.
        if (tree.Count!=1) { error = "Invalid formula:" + tree[0].type; return null; }
        if (!tree[0]._issolved) { error = "Invalid operation:" + tree[0].type; return null; }


        if (optimize)
        {
            if (toprint != null) toprint.Add("BEFORE OPTIMIZE: " + printstackrecursive(tree[0]));
            // Tree-level simplification catches constant subtrees the flat pass cannot reach, such
            // as the operands of min, max and the clamp functions.
            optimizerecursive(tree[0], toprint);
        }
        if (toprint != null) toprint.Add("FINAL: " + printstackrecursive(tree[0]));

        // Children-first order places each node after its children in the array, with the root
        // last.
        List<Operation> newstack = new List<Operation>();
        liniarizetree(tree[0], newstack);
        return newstack.ToArray();
    }
    /// <summary>
    /// Returns the index of the last token of the operand starting at s. For a single token that is
    /// s itself; for a bracket it is the matching ')'. A function word first steps onto its '('. An
    /// index past the end gives the last index.
    /// </summary>
    private static int operandend(List<Operation> tree, int s)
    {
        if (s >= tree.Count) return tree.Count - 1;
        int e = s, lv = 0;
        if (tree[e].type == 'P' || tree[e].type == 'A' || tree[e].type == 'c' || tree[e].type == 'n') e++;
        for (; e < tree.Count; e++)
        {
            if (tree[e].type == '(') lv++; else if (tree[e].type == ')') lv--;
            if (lv <= 0) break;
        }
        return e < tree.Count ? e : tree.Count - 1;
    }
    /// <summary>
    /// Post-order walk: left subtree, right subtree, then the node, so execute meets every child
    /// before its parent.
    /// </summary>
    static void liniarizetree(Operation op, List<Operation> newstack)
    {
        if (op.left != null) liniarizetree(op.left, newstack);
        if (op.right != null) liniarizetree(op.right, newstack);
        newstack.Add(op);
    }

    /// <summary>
    /// Builds debug text for the flat token list, with constants shown as numbers and other tokens
    /// as their type letter.
    /// </summary>
    static string printstack(List<Operation> stack)
    {
        string op = "";
        foreach (Operation opv in stack)
        {
            op += opv.ToString() + " ";
        }
        return op;
    }
    /// <summary>
    /// Simplifies the tree bottom-up, visiting both children before the node, so folded children
    /// can enable a fold here. A node whose two children are constants becomes a constant.
    /// Otherwise an identity operand is dropped: 0+x and 1*x on the left; x+0, x-0, x*1, x/1 and
    /// x^1 on the right. Nodes are rewritten in place, so parents keep valid references.
    /// </summary>
    static void optimizerecursive(Operation op, List<string> toprint)
    {
        if (op.left != null && op.right != null)
        {
            optimizerecursive(op.right, toprint);
            optimizerecursive(op.left, toprint);
            // Noise nodes are excluded because their value depends on the sample point, not only
            // on their argument.
            if (op.left.type == 'C' && op.right.type == 'C' && op.type != 'P' && op.type != 'A')
            {
                // Children are resolved before the node because optimizeresolve reads their result
                // fields; for example, 2 min 5 becomes the constant 2.
                optimizeresolve(op.left); optimizeresolve(op.right); optimizeresolve(op);
                op.value = op.result;
                if (toprint != null) toprint.Add("OPTIMIZED " + op.left.ToString() + op.ToString() + op.right.ToString() + "  to " + op.value.ToString());
                op.type = 'C'; op.left = null; op.right = null;
                if (toprint != null) toprint.Add("OPTIMIZED after:" + op.ToString());
            }
            else if (op.left.type == 'C')
            {
                if ((op.type == '+' && Mathf.Abs(op.left.value - 0) < 0.000001f) || (op.type == '*' && Mathf.Abs(op.left.value - 1) < 0.000001f))
                {
                    // The node takes over the kept child's type, value, result, slot and children
                    // in place, so its parent needs no relinking; 1*x becomes a load of x's slot.
                    op.value = op.right.value; op.result = op.right.result;
                    op.varindex = op.right.varindex;
                    Debug.Log(op.left.result+" "+op.right.result);
                    if (toprint != null) toprint.Add("REDUCED. " + op.left.ToString() + op.ToString() + op.right.ToString() + "  to " + op.right.ToString());
                    op.type = op.right.type; op.left = op.right.left; op.right = op.right.right;
                }
            }
            else if (op.right.type == 'C')
            {
                // This mirror case, for a constant right operand, also covers '-', '/' and '^',
                // where only the right side is an identity: x-0, x/1 and x^1.
                if (((op.type == '+' || op.type == '-') && Mathf.Abs(op.right.value - 0) < 0.000001f) || ((op.type == '*' || op.type == '/' || op.type == '^') && Mathf.Abs(op.right.value - 1) < 0.000001f))
                {
                    op.value = op.left.value; op.result = op.left.result;
                    op.varindex = op.left.varindex;
                    if (toprint != null) toprint.Add("REDUCED " + op.left.ToString() + op.ToString() + op.right.ToString() + "  to " + op.left.ToString());
                    Operation oldleft = op.left;
                    op.type = oldleft.type; op.left = oldleft.left; op.right = oldleft.right;
                }

            }
        }
    }
    /// <summary>
    /// Computes one node's result from its children's result fields during folding, matching
    /// execute for the operators that can fold. For clamp01 and clampminus10, only the argument
    /// child counts. Unlisted types, such as loads and noise, leave result untouched.
    /// </summary>
    static void optimizeresolve(Operation op)
    {
        if (op.type == 'C') op.result = op.value;
        else if (op.type == '+') op.result = op.left.result + op.right.result;
        else if (op.type == '-') op.result = op.left.result - op.right.result;
        else if (op.type == '*') op.result = op.left.result * op.right.result;
        else if (op.type == 'm') op.result = Mathf.Min(op.left.result, op.right.result);
        else if (op.type == 'M') op.result = Mathf.Max(op.left.result, op.right.result);
        else if (op.type == 'c') op.result = Mathf.Clamp01(op.right.result);
        else if (op.type == 'n') op.result = Mathf.Clamp(op.right.result, -1, 0);
        else if (op.type == '/') op.result = op.left.result / op.right.result;
        else if (op.type == '%') op.result = op.left.result % op.right.result;
        else if (op.type == '^') op.result = Mathf.Pow(op.left.result, op.right.result);
    }
    /// <summary>
    /// Builds debug text for a tree in in-order, without brackets, so precedence is not visible in
    /// the output.
    /// </summary>
    static string printstackrecursive(Operation stack)
    {
        return (stack.left != null ? printstackrecursive(stack.left) : "") + (stack.type == 'C' ? stack.value.ToString() : stack.type.ToString()) + (stack.right != null ? printstackrecursive(stack.right) : "");
    }
    /// <summary>
    /// One token during parsing and one instruction after compiling. Type letters: C constant, L
    /// load, S store, m/M min/max, c clamp01, n clampminus10, P Perlin, A PerlinAbs, plus the
    /// arithmetic signs and brackets.
    /// </summary>
    public class Operation
    {
        public char type = 'C';
        /// <summary>
        /// The constant for C nodes; function nodes keep the default 1, which execute multiplies
        /// into their argument.
        /// </summary>
        public float value = 1;
        public Operation left = null;
        public Operation right = null;
        /// <summary>
        /// The node's output from the latest execute or fold. Parents read it directly, so these
        /// objects carry state from one evaluation to the next.
        /// </summary>
        public float result = 0;
        /// <summary>
        /// The variable slot for L and S nodes.
        /// </summary>
        public int varindex = 0;
        /// <summary>
        /// Marks a finished operand during reduction: constants and loads from the start, operators
        /// and functions once their children are attached. _depth is the bracket level used to
        /// choose the next run.
        /// </summary>
        public bool _issolved = false;
        public int _depth = 0;
        /// <summary>
        /// The constructors differ by argument type: a float sets value (constants), an int sets
        /// varindex (loads and stores).
        /// </summary>
        public Operation(char _type,float _value)
        {
            type = _type;
            value = _value;
            if (type == 'C' || type == 'L') _issolved = true;
        }
        public Operation(char _type, int _varindex)
        {
            type = _type;
            varindex = _varindex;
            if (type == 'C' || type == 'L') _issolved = true;
        }
        public Operation(char _type)
        {
            type = _type;
            if (type == 'C' || type == 'L') _issolved = true;
        }
        public override string ToString()
        {
            return type == 'C' ? value.ToString() : type.ToString();
        }
    }

    /// <summary>
    /// Holds a compiled formula, or only an error message when compiling failed; isValid tells the
    /// two apart.
    /// </summary>
    public class LoadedFormula
    {
        Operation[] instructions;
        float[] variables;
        public string error { get; private set; } = "";
        public bool isValid { get; private set; } = true;
        /// <summary>
        /// A null or empty instruction array marks the instance invalid even though no compile
        /// error was reported.
        /// </summary>
        public LoadedFormula(Operation[] _instructions,int variablecount)
        {
            if (_instructions == null || _instructions.Length < 1)
            {
                error = "Missing instructions.";
                isValid = false;
            }
            instructions = _instructions;
            variables = new float[variablecount];
        }
        /// <summary>
        /// This form holds no instructions or variables, so check isValid before calling execute.
        /// </summary>
        public LoadedFormula(string _error)
        {
            error = _error;
            isValid = false;
        }
        /// <summary>
        /// Evaluates the formula at one point by running the instructions in array order. Every
        /// operand's result was set earlier in the same pass, and stores fill variables before
        /// later loads read them. Perlin and PerlinAbs treat value times their argument as a
        /// frequency f and sample at (x*f, y*f, z*f).
        /// </summary>
        public float execute(float x, float y, float z)
        {
            foreach (Operation op in instructions)
            {
                if (op.type == 'C') op.result = op.value;
                else if (op.type == 'L') op.result = variables[op.varindex];
                else if (op.type == '*') op.result = op.left.result * op.right.result;
                else if (op.type == '-') op.result = op.left.result - op.right.result;
                else if (op.type == 'S') variables[op.varindex] = op.right.result;
                else if (op.type == '+') op.result = op.left.result + op.right.result;
                else if (op.type == 'c')
                {
                    // The clamps scale the argument by the node's value, then limit it to 0..1
                    // here, and to -1..0 for 'n' below.
                    op.result = op.value * op.right.result;
                    if (op.result > 1) op.result = 1; else if (op.result < 0) op.result = 0;
                }
                else if (op.type == 'A') { float brld = op.value * op.right.result; op.result = PerlinAbs(x * brld, y * brld, z * brld); }
                else if (op.type == 'n')
                {
                    op.result = op.value * op.right.result;
                    if (op.result > 0) op.result = 0; else if (op.result < -1) op.result = -1;
                }
                else if (op.type == 'P') { float brld = op.value * op.right.result; op.result = Perlin(x * brld, y * brld, z * brld); }
                else if (op.type == 'm')
                {
                    op.result = op.left.result;
                    if (op.result > op.right.result) op.result = op.right.result;
                }
                else if (op.type == 'M')
                {
                    op.result = op.left.result;
                    if (op.result < op.right.result) op.result = op.right.result;
                }
                else if (op.type == '/') op.result = op.left.result / op.right.result;
                else if (op.type == '%') op.result = op.left.result % op.right.result;
                else if (op.type == '^') op.result = Mathf.Pow(op.left.result, op.right.result);
            }
            // The last instruction is the final statement's root, so its result is the formula's
            // value.
            return instructions[instructions.Length - 1].result;
        }
    }
}
