/// <summary>
/// Brush skeleton whose overrides each just call the UIMechaBrush base, with _OnInit returning
/// true, so it acts exactly like its base.
/// </summary>
public class UIMechaBrush_Template : UIMechaBrush {
    protected override void _OnCreate() {
        base._OnCreate();
    }

    protected override void _OnDestroy() {
        base._OnDestroy();
    }

    protected override bool _OnInit() {
        base._OnInit();
        return true;
    }

    protected override void _OnFree() {
        base._OnFree();
    }

    protected override void _OnOpen() {
        base._OnOpen();
    }

    protected override void _OnClose() {
        base._OnClose();
    }

    protected override void _OnUpdate() {
        base._OnUpdate();
    }
}
