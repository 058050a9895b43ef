/*
 * Operator PIN presenter contract that adds only the IsVerified flag.
 */
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.OperatorPin;

public interface IOperatorPinPresenter : IPresenter
{
    bool IsVerified { get; }
}
