/*
 * Holds references to a tally statistic element's seven configured properties and turns them into
 * a per-run object. After the base binding, BindPropertyInstanceReferences copies the next seven
 * entries of the shared property group into typed slots. The run space built by
 * CreateElementRunSpace later evaluates those slots against the running model. GetUnits reads the
 * stored enum value of the units slot directly, without evaluating it in a run.
 */
#pragma warning disable 1591 
namespace Storage
{
#region Element: TallyStatistic

	using global::Dorvetec.DorvetecEnums;
	using global::Properties2;
	using global::Hosting;
	using global::App.Experiments;

    [Dorvetec.Containers.HasUnits]
    internal class StatisticElement : LogExpressions.ModelElement
    {
	    private EnumGridProperty m_unitTypeProp;
	    private PropertyInstance m_resultsDataSourceProp;
	    private PropertyInstance m_resultsCategoryProp;
	    private PropertyInstance m_resultsDataItemProp;
	    private BoolExpression m_scopeProp;
	    private EnumGridProperty m_confidenceProp;
	    private NumericExpression m_reportOnEndProp;

	    public EnumGridProperty UnitsProperty
	    {
		    get
		    {
			    return m_unitTypeProp;
	        }
		    private set
		    {
			    m_unitTypeProp = value;
	        }
	    }

	    public PropertyInstance DataSourceExpression
	    {
		    get
		    {
			    return m_resultsDataSourceProp;
	        }
		    private set
		    {
			    m_resultsDataSourceProp = value;
	        }
	    }

	    public PropertyInstance CategoryExpression
	    {
		    get
		    {
			    return m_resultsCategoryProp;
	        }
		    private set
		    {
			    m_resultsCategoryProp = value;
	        }
	    }

	    public PropertyInstance DataItemExpression
	    {
		    get
		    {
			    return m_resultsDataItemProp;
	        }
		    private set
		    {
			    m_resultsDataItemProp = value;
	        }
	    }

	    public BoolExpression ScopeProperty
	    {
		    get
		    {
				return m_scopeProp;
			}
		    private set
		    {
			    m_scopeProp = value;
	        }
	    }

	    public EnumGridProperty ConfidenceProperty
	    {
		    get
		    {
			    return m_confidenceProp;
	        }
		    private set
		    {
			    m_confidenceProp = value;
	        }
	    }

	    public NumericExpression ReportOnEndProperty
	    {
		    get
		    {
			    return m_reportOnEndProp;
	        }
		    private set
		    {
			    m_reportOnEndProp = value;
	        }
	    }

	    public StatisticElement(TallyStatisticDefinition definition, string Name, ElementScope scope)
			: base(definition, Name, scope)
	    {
	    }

	    /// <summary>
	    /// Reads slots in a fixed order, starting where the base class stopped. The order here must
	    /// match the order in which the element's definition declares these seven properties; a
	    /// mismatch shows up as an InvalidCastException on a cast line, or as a property bound to
	    /// the wrong slot. Returns the index just past the last slot read, e.g. a base returning 4
	    /// makes this return 11.
	    /// </summary>
	    protected override int BindPropertyInstanceReferences(int index)
	    {
		    index = base.BindPropertyInstanceReferences(index);
		    this.UnitsProperty = (EnumGridProperty)propertyGroup[index++];
		    this.DataSourceExpression = propertyGroup[index++];
		    this.CategoryExpression = propertyGroup[index++];
		    this.DataItemExpression = propertyGroup[index++];
		    this.ScopeProperty = (BoolExpression)propertyGroup[index++];
		    this.ConfidenceProperty = (EnumGridProperty)propertyGroup[index++];
		    this.ReportOnEndProperty = (NumericExpression)propertyGroup[index++];
		    return index;
	    }

	    /// <summary>
	    /// Each run gets its own StatisticRunSpace, which holds the per-run tally; this element
	    /// only carries the configuration the run space reads.
	    /// </summary>
	    public override LogExpressions.ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, ModelRun run)
	    {
		    return new StatisticRunSpace(parent, run, this);
	    }

        public override int IconIndex
	    {
		    get { return 11; }
	    }

		/// <summary>
		/// Uses the raw enum value stored on the property rather than evaluating it in a run,
		/// unlike StatisticRunSpace.Initialize, which resolves the same property through
		/// GetEnumValue.
		/// </summary>
		public override UnitType GetUnits()
		{
			return (UnitType)this.UnitsProperty.enumValue;
		}
    }
#endregion
}
#pragma warning restore 1591 
