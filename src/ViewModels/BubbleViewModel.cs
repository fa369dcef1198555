/*
 * Declares an empty view model class with no members or behaviour.
 */
namespace CollageMaker.ViewModels
{
    public class BubbleViewModel
    {

    }
}
