/*
 * Two internal callback and event delegate pairs; each event form puts a sender object before the
 * callback's parameters.
 */
using System.Windows.Forms;

namespace Jam.Forms
{
	internal delegate void NotifyAnimationCallback(int size);

	internal delegate void NotifyAnimationEvent(object sender, int size);

	internal delegate void NotifyAnimationFinishedCallback();

	internal delegate void NotifyAnimationFinishedEvent(object sender);
}
