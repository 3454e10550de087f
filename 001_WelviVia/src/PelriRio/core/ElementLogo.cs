/*
 * Logo element type: a 1×1 element with only a constructor.
 */
namespace PelriRio.core
{
    class ElementLogo :ElementBase
    {
        public ElementLogo(LabelModel label)
            : base(label, ELEMENTTYPE.LOGO, "", 0, 0, 1f, 1f, false)
        {
        }
    }
}
