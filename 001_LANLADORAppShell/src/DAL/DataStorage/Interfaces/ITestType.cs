/*
 * A test type made of an id and display text, with ToString redeclared so that implementers supply
 * their own.
 */
namespace LANLADOR.AppShell.DAL.DataStorage.Interfaces
{
    public interface ITestType
    {
        string Id { get; set; }
        string Text { get; set; }
        string ToString();
    }
}
