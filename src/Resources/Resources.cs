// The app's resources (Resources/Images) are embedded files; MainPage's using names this namespace.
namespace CollageMaker.Resources
{
}
