/*
 * Nested static classes each pair a constant Name string with an Order number from 1 to 5.
 */
using UnityEngine;

public static class Menu
{
    /// <summary>
    /// Joined into each Name at compile time, so all five names share this leading segment; being
    /// const, Name and Order can serve as attribute arguments.
    /// </summary>
    private const string Prefix = "CyneLin/";
    
    public static class CarVariantEditorGui
    {
        public const string Name = Prefix + "Advanced car variant editing";
        public const int Order = 1;
    }

    public static class ImportCar
    {
        public const string Name = Prefix + "Import car from Race Kings";
        public const int Order = 2;
    }
    
    public static class LogTopics
    {
        public const string Name = Prefix + "Log topics";
        public const int Order = 3;
    }

    public static class ShaderLods
    {
        public const string Name = Prefix + "Shader LODs";
        public const int Order = 4;
    }

    public static class ScriptableObjectCreator
    {
        public const string Name = Prefix + "ScriptableObject creator";
        public const int Order = 5;
    }
}
