/// <summary>
/// Serializable autocomplete data; a default instance has null matches and isValid false.
/// </summary>
[System.Serializable]
public struct AutocompleteResult {
    public int userWrittenCount;
    public string[] matches;

    public bool isValid;
}
