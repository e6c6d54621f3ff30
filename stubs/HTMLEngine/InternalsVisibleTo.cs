// Part of the stand-in for the HTMLEngine library.
// HTMLEngine's first-commit enums (TextAlign, VertAlign, DrawTextDeco, ...) are internal and are
// built in this library, while the game's page classes use them; the game (and its tests) may see
// this library's internal types.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]
