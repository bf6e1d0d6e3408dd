/*
 * Declares the WPF application class, which adds no members of its own.
 */
using System.Windows;

namespace CLIP
{
	public class App : Application
	{
	}
}
