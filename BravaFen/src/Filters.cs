/*
 * Defines a pass-through filter base and a factory that builds an array of independent filter
 * objects, whose concrete type depends on the options' FilterType.
 */
namespace BravaFen
{
  internal class FilterBase
  {
    public virtual void Reset()
    {
    }

    /// <summary>
    /// Base behaviour returns the input unchanged, and Reset does nothing.
    /// </summary>
    public virtual double Apply(double value)
    {
      return value;
    }

    public bool IsEnabled = false;
    public int Order = 0;

    /// <summary>
    /// Creates a new filter for each slot, so filters share no state; count 0 gives an empty array.
    /// A FilterType outside the three members leaves slots null. For Standard without coefficients,
    /// rate 25 passes 50 to FirFilter.
    /// </summary>
    public static FilterBase[] CreateFilters(BravodexEngineOptions options, double rate, int count)
    {
      FilterBase[] list = new FilterBase[count];
      for (int i = 0; i < count; i++)
      {
        switch (options.FilterType)
        {
          case BravodexEngineOptions.FilterTypeEnum.Standard:
            if (options.FilterCoeff == null)
            {
              list[i] = new FirFilter(rate * 2);
            }
            else
            {
              list[i] = new FirFilter(options.FilterCoeff);
            }
            break;
          case BravodexEngineOptions.FilterTypeEnum.TypeB_100:
            list[i] = new SlowIirFilter();
            break;
          case BravodexEngineOptions.FilterTypeEnum.TypeB_25:
            list[i] = new SwitchableIirFilter(rate);
            break;
        }
      }
      return list;
    }
  }
}
