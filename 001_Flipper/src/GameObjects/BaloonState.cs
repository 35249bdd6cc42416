/*
 * Declares the two states, Idle and Pushing, that BaloonState can hold.
 */
namespace Flipper.GameObjects
{
	enum BaloonState { Idle, Pushing }
}
