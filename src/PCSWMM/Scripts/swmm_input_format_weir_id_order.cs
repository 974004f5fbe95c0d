namespace PCSWMM.Scripts
{
    /// <summary>
    /// Positions of the weir fields in a weir link's Data, in the order of FieldCatalog's weir
    /// fields: the five common link fields (name, inlet and outlet node, description, tag) come
    /// first, so the weir's own fields start at 5.
    /// </summary>
    public enum swmm_input_format_weir_id_order
    {
        name,
        inlet_node,
        outlet_node,
        description,
        tag,
        type,
        height,
        length,
        side_slope,
        inlet_offset,
        discharge_coeff,
        flap_gate,
        end_contractions,
        end_coeff,
        surcharge,
        curve,
        road_width,
        road_surface
    }
}
