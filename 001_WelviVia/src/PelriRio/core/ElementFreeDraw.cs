/*
 * Free-draw element type: a 1×1 element at the origin with only a constructor.
 */
using PelriRio.draws;

namespace PelriRio.core
{
    class ElementFreeDraw : ElementBase
    {
        public ElementFreeDraw(LabelModel label)
            : base(label, ELEMENTTYPE.FREEDRAW, "", 0, 0, 1f, 1f, false)
        {
        }
    }
}
