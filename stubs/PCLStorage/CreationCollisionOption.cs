// Stands in for PCLStorage's CreationCollisionOption: what to do when a file to create already exists.
namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3
    }
}
