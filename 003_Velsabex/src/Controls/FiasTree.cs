using DevExpress.Utils;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Velsabex.Controls;

/// <summary>Строка кэша — одного узла дерева.</summary>
public class PickerTreeNode
{
    public string Key { get; set; }
    public string ParentKey { get; set; }
    public PickerNodeKind Kind { get; set; }
    public bool IsActive { get; set; } = true;
    public string Name { get; set; }
    public string Code { get; set; }
    public int? Value { get; set; }
    public string DisplayText { get; set; }
    public int Sort { get; set; }
}

/// <summary>
/// Общий хелпер древовидного выбора: иконки по типу узла и упорядочивание дерева.
/// </summary>
public static class PickerTree
{
    private static readonly Lazy<ImageCollection> Images = new(CreateNodeImages);

    /// <summary>Иконки узлов (индексы: Gost, Clause, Indicator, Value).</summary>
    public static ImageCollection NodeImages => Images.Value;

    /// <summary>
    /// Упорядочивает узлы обходом дерева в глубину любой глубины;
    /// ветки, в которых нет ни одного узла со значением, отбрасываются.
    /// </summary>
    public static List<PickerTreeNode> Arrange(List<PickerTreeNode> nodes)
    {
        // Roots have a null ParentKey and are kept out of the lookup; a key with no children gives
        // an empty sequence.
        var children = nodes.Where(n => n.ParentKey != null).ToLookup(n => n.ParentKey);
        var result = new List<PickerTreeNode>(nodes.Count);

        bool Emit(PickerTreeNode node)
        {
            result.Add(node);
            if (node.Value != null) return true; // лист со значением

            // Remembers where this node's subtree starts so a branch with no values can be cut
            // back out.
            int mark = result.Count - 1;
            bool any = false;
            // Children are sorted by Sort, then Name. A cycle in the keys would recurse without
            // end.
            foreach (var ch in children[node.Key].OrderBy(i => i.Sort).ThenBy(k => k.Name))
                any |= Emit(ch);

            // Example: a Gost whose Clause has no Value leaves under it makes both Gost and Clause
            // removed, and the result count goes back to mark.
            if (!any) result.RemoveRange(mark, result.Count - mark); // пустая ветка — убрать
            return any;
        }

        // Nodes whose ParentKey points to a missing key are never reached and are dropped.
        foreach (var root in nodes.Where(n => n.ParentKey == null).OrderBy(n => n.Sort).ThenBy(n => n.Name))
            Emit(root);

        return result;
    }

    /// <summary>
    /// Однострочное представление для узкого грида: схлопывает всё пробельное
    /// (переводы строки, таб, повторы) до одного пробела, обрезает по краям.
    /// Исходный текст не меняется — только отображение; unicode-знаки сохраняются.
    /// </summary>
    public static string SingleLine(string text) =>
        string.IsNullOrEmpty(text)
            ? text
            : string.Join(' ', text.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries));

    #region Images

    private static ImageCollection CreateNodeImages()
    {
        ImageCollection list = new() { ImageSize = new Size(16, 16) };
        // The order here sets the image indices and must follow the PickerNodeKind order.
        foreach (var f in new[] { "node_gost.png", "node_clause.png", "node_indicator.png", "node_value.png" })
            list.AddImage(LoadEmbeddedImage(f));
        return list;
    }

    private static Image LoadEmbeddedImage(string file)
    {
        var asm = typeof(Program).Assembly;
        var resource = asm.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith("." + file, StringComparison.OrdinalIgnoreCase));
        // A missing resource gives a blank 16x16 image, so the indices stay in line.
        if (resource == null) return new Bitmap(16, 16);

        using var stream = asm.GetManifestResourceStream(resource);
        if (stream == null) return new Bitmap(16, 16);
        using var src = System.Drawing.Image.FromStream(stream);
        // A copy is made because the source image is tied to the stream that is disposed here.
        return new Bitmap(src, new Size(16, 16));
    }

    #endregion
}
