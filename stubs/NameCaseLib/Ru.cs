// Stand-in for NameCaseLib (Russian name declension, not served here): Ru.QFullName and
// Ru.DetectGender as Velsabex calls them (Utils/Exts.cs). "Фамилия Имя Отчество" is put into the
// genitive word by word by the common endings; job titles ("Генеральный директор") go the same way.
using NameCaseLib.NCL;

namespace NameCaseLib
{
    public class Ru
    {
        private const string Consonants = "бвгджзклмнпрстфхцчшщ";
        private static readonly string[] MaleNamesInA = ["никита", "илья", "фома", "кузьма", "лука", "савва", "данила", "гаврила"];
        private static readonly string[] FemaleNamesInSoftSign = ["любовь", "нинель", "адель", "рашель", "эсфирь", "юдифь"];

        /// <summary>
        /// The full name in the case asked. Words: surname, first name, patronymic; further words
        /// ("оглы") stay. A lowercase word after the first is declined only when it follows a declined
        /// adjective ("Генеральный директор"), else it is a complement that stays ("Начальник лаборатории").
        /// </summary>
        public string QFullName(string fullName, Padeg padeg, Gender gender)
        {
            if (padeg == Padeg.Imenit || string.IsNullOrWhiteSpace(fullName))
                return fullName;
            var man = (gender == Gender.Unknow ? DetectGender(fullName) : gender) != Gender.Woman;
            var words = fullName.Split([' '], StringSplitOptions.RemoveEmptyEntries);
            var agrees = false;
            for (var i = 0; i < words.Length; i++)
            {
                var word = words[i].ToLowerInvariant();
                var isName = i == 0 || char.IsUpper(words[i][0]);
                if (!isName && !agrees)
                    continue;
                words[i] = !isName || i == 0
                    ? string.Join("-", words[i].Split('-').Select(p => KeepCase(p, Surname(p.ToLowerInvariant(), man, !isName))))
                    : KeepCase(words[i], i == 1 ? FirstName(word, man) : i == 2 ? Patronymic(word, man) : word);
                agrees = IsAdjective(word);
            }
            return string.Join(" ", words);
        }

        /// <summary>By the patronymic, else the first name, else the surname; Unknow when none tells.</summary>
        public Gender DetectGender(string fullName)
        {
            var words = (fullName ?? "").ToLowerInvariant().Split([' '], StringSplitOptions.RemoveEmptyEntries);
            if (words.Contains("оглы"))
                return Gender.Man;
            if (words.Contains("кызы"))
                return Gender.Woman;
            if (words.Length > 2 && words[2].EndsWith("ич"))
                return Gender.Man;
            if (words.Length > 2 && words[2].EndsWith("на"))
                return Gender.Woman;
            if (words.Length > 1 && FirstNameGender(words[1]) is var byName && byName != Gender.Unknow)
                return byName;
            if (words.Length == 0)
                return Gender.Unknow;
            var surname = words[0];
            if (EndsWith(surname, "ова", "ева", "ёва", "ина", "ына", "ая", "яя"))
                return Gender.Woman;
            if (EndsWith(surname, "ов", "ев", "ёв", "ин", "ын", "ий", "ый", "ой"))
                return Gender.Man;
            return Gender.Unknow;
        }

        private static Gender FirstNameGender(string name)
        {
            if (EndsWith(name, "а", "я"))
                return MaleNamesInA.Contains(name) ? Gender.Man : Gender.Woman;
            if (name.EndsWith("ь"))
                return FemaleNamesInSoftSign.Contains(name) ? Gender.Woman : Gender.Man;
            return name.Length > 0 && (Consonants + "й").IndexOf(name[name.Length - 1]) >= 0 ? Gender.Man : Gender.Unknow;
        }

        /// <summary>Surnames, and the nouns of job titles (noun: no change of -й, as in "лабораторией").</summary>
        private static string Surname(string s, bool man, bool noun)
        {
            // Adjectival endings decline alike whatever the gender given.
            if (EndsWith(s, "ый", "ой"))
                return Cut(s, 2) + "ого";
            if (s.EndsWith("ий"))
                return Cut(s, 2) + (EndsWith(Cut(s, 2), "г", "к", "х") ? "ого" : "его");
            if (s.EndsWith("ая"))
                return Cut(s, 2) + (EndsWith(Cut(s, 2), "ж", "ш", "щ", "ч") ? "ей" : "ой");
            if (s.EndsWith("яя"))
                return Cut(s, 2) + "ей";
            if (!man && !noun)
                return EndsWith(s, "ова", "ева", "ёва", "ина", "ына") ? Cut(s, 1) + "ой" : VowelEnding(s);
            if (EndsWith(s, "ых", "их"))
                return s;
            if (s.EndsWith("ь") || (!noun && s.EndsWith("й")))
                return Cut(s, 1) + "я";
            return EndsWithConsonant(s) ? s + "а" : VowelEnding(s);
        }

        private static string FirstName(string s, bool man)
        {
            if (!man)
                return s.EndsWith("ь") ? Cut(s, 1) + "и" : VowelEnding(s);
            switch (s)
            {
                case "павел": return "павла";
                case "лев": return "льва";
                case "пётр" or "петр": return "петра";
            }
            if (s.EndsWith("ой"))
                return s;
            if (EndsWith(s, "й", "ь"))
                return Cut(s, 1) + "я";
            return EndsWithConsonant(s) ? s + "а" : VowelEnding(s);
        }

        private static string Patronymic(string s, bool man)
            => man ? (s.EndsWith("ич") ? s + "а" : s) : (s.EndsWith("на") ? Cut(s, 1) + "ы" : s);

        /// <summary>-а gives -ы (-и after г, к, х, ж, ш, щ, ч), -я gives -и; other endings stay.</summary>
        private static string VowelEnding(string s)
        {
            if (s.EndsWith("я"))
                return Cut(s, 1) + "и";
            if (s.EndsWith("а"))
                return Cut(s, 1) + (EndsWith(Cut(s, 1), "г", "к", "х", "ж", "ш", "щ", "ч") ? "и" : "ы");
            return s;
        }

        private static bool IsAdjective(string s) => EndsWith(s, "ий", "ый", "ой", "ая", "яя");

        private static bool EndsWithConsonant(string s) => s.Length > 0 && Consonants.IndexOf(s[s.Length - 1]) >= 0;

        private static bool EndsWith(string s, params string[] endings) => endings.Any(s.EndsWith);

        private static string Cut(string s, int n) => s.Substring(0, s.Length - n);

        /// <summary>The declined word written in the case of the word given: all capitals, or capitals where it had them.</summary>
        private static string KeepCase(string word, string declined)
        {
            if (word.Length > 1 && word == word.ToUpperInvariant())
                return declined.ToUpperInvariant();
            var chars = declined.ToCharArray();
            for (var i = 0; i < chars.Length && i < word.Length; i++)
                if (char.IsUpper(word[i]))
                    chars[i] = char.ToUpperInvariant(chars[i]);
            return new string(chars);
        }
    }
}

namespace NameCaseLib.NCL
{
    /// <summary>Grammatical cases the program asks for.</summary>
    public enum Padeg
    {
        Imenit,
        Rodit
    }

    public enum Gender
    {
        Unknow,
        Man,
        Woman
    }
}
