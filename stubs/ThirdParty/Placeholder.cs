// Placeholder so the stand-in project of the outside libraries builds before its files land.
namespace Steamworks { }
