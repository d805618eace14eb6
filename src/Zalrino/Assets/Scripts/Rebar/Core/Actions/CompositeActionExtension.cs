namespace Rebar.Ui
{
    public static class CompositeActionExtension
    {
        //If one of the two actions is already a composite action, then add the other path onto it, otherwise create a new action that has the two of them.
        public static CompositeAction And(this IAction first, IAction with)
        {
            if (with == null)
            {
                if (first is CompositeAction)
                {
                    return first as CompositeAction;
                }
                else
                {
                    return new CompositeAction(first);
                }
            }
            
            if(first is CompositeAction)
            {
                return (first as CompositeAction).And((with));
            }
            else if (with is CompositeAction)
            {
                return (with as CompositeAction).And(first);
            }
            else
            {
                return new CompositeAction(first, with);
            }
        }
    }
}
