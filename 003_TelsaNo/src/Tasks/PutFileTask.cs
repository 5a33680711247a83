/*
 * Declares PutFileTask as a public class in TelsaNo.Tasks with no members.
 */
namespace TelsaNo.Tasks
{
    public class PutFileTask
    {
    }
}
