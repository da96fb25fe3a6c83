/*
 * Combo box item that pairs a FileType value with its shown name.
 */
using JalriTo;

namespace JalriTo;

public class FileTypeComboValue
{
    public FileType Value { get; set; }
    public string Name { get; set; }
}
