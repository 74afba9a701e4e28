namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// 機器プラグイン（機器種別定義の assembly と class で指定し、アプリケーションが実装する）
    /// </summary>
    public interface IEquipment
    {
    }

    /// <summary>
    /// 機器コマンドプラグイン（機器種別定義の command で指定し、アプリケーションが実装する）
    /// </summary>
    public interface ICommand
    {
    }
}
