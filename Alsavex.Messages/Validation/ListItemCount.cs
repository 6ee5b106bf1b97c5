/*
 * Validation attribute that passes when a list's item count lies within an inclusive minimum and
 * maximum; for example, min 1 and max 3 accept 1 to 3 items.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Validation
{
    public class ListItemCount : ValidationAttribute
    {
        private readonly int _maxItems;
        private readonly int _minItems;

        public ListItemCount(int minItems, int maxItems, string message)
            : base(message)
        {
            _minItems = minItems;
            _maxItems = maxItems;
        }

        public override bool IsValid(object value)
        {
            var list = value as IList;
            // A null value, or one that does not implement IList, counts as zero items, so it
            // fails when minItems is 1 and passes when it is 0.
            var count = list == null ? 0 : list.Count;

            if (count < _minItems)
                return false;

            if(count > _maxItems)
                return false;

            return true;
        }
    }
}
