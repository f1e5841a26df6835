/*
 * Names two scrollbar value orders, from zero to one or reversed.
 */
namespace PromotSystem {
    public enum ScrollbarValueType {
        ZeroToOne,
        OneToZero,
    }
}
