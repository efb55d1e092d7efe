// Stand-in for the maker's toolkit: the pieces the chat pages name.

// The chat pages import this namespace of the maker's file-vault library without using any of it.
namespace DRAMFileVault
{
    /// <summary>Marks the namespace; the library's types aren't used by these pages.</summary>
    public static class DRAMFileVaultNamespace { }
}
