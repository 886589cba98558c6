/*
 * Holds the palette's user-facing text in every supported locale and looks it up by key. Each row
 * of Table is a fixed-length array whose columns follow the order of Locales.All. Get turns a
 * locale into a column index through that same array, so the two must stay aligned. An unknown key
 * or locale does not fail the lookup: the key itself or the English column comes back instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarveVel.Palette
{
    /// <summary>
    /// The table is built once, when the class is first used, and nothing here modifies it
    /// afterwards.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Each row has nine entries in the order en, zh-Hans, zh-Hant, ja, ko, de, fr, it, es,
        /// matching Locales.All. Adding a locale means inserting a column at the same position in
        /// every row. A row shorter than All makes Get throw IndexOutOfRangeException for the
        /// locales past its end. Keys use the dictionary's default case-sensitive comparer, so
        /// "Search" does not find "search". Rows whose text is the same in several locales, such as
        /// "ok", still need every column filled. Every column of "lockedText" carries both {0} and
        /// {1}, sometimes in a different order; only the placeholder numbers, not their positions,
        /// have to agree across columns.
        /// </summary>
        private static readonly Dictionary<string, string[]> Table =
            new Dictionary<string, string[]>
        {
            { "search", new[] { "Search symbols", "搜索符号", "搜尋符號", "記号を検索",
                "기호 검색", "Symbole suchen", "Rechercher un symbole",
                "Cerca simboli", "Buscar símbolos" } },
            { "library", new[] { "Library", "符号库", "符號庫", "ライブラリ",
                "라이브러리", "Bibliothek", "Bibliothèque", "Libreria", "Biblioteca" } },
            { "allLibraries", new[] { "All libraries", "全部符号库", "全部符號庫",
                "すべてのライブラリ", "모든 라이브러리", "Alle Bibliotheken",
                "Toutes les bibliothèques", "Tutte le librerie", "Todas las bibliotecas" } },
            { "repeat", new[] { "Keep placing", "连续放置", "連續放置", "続けて配置",
                "계속 배치", "Mehrfach platzieren", "Placer en continu",
                "Posiziona di seguito", "Colocar varios" } },
            { "ask", new[] { "Ask for attributes", "放置后填写属性", "放置後填寫屬性",
                "配置後に属性を入力", "배치 후 속성 입력", "Attribute abfragen",
                "Demander les attributs", "Chiedi gli attributi", "Pedir atributos" } },
            { "scale", new[] { "Scale", "比例", "比例", "尺度", "축척", "Maßstab", "Échelle", "Scala", "Escala" } },
            { "scaleAuto", new[] { "Auto (drawing scale)", "自动（图纸比例）", "自動（圖面比例）",
                "自動（図面の尺度）", "자동(도면 축척)", "Automatisch (Zeichnungsmaßstab)",
                "Auto (échelle du dessin)", "Auto (scala del disegno)", "Auto (escala del dibujo)" } },
            { "scaleHint", new[] { "Applies to schematic symbols. Real-size symbols are always placed at 1:1.",
                "只对原理图符号生效。按实际尺寸绘制的符号始终 1:1 放置。",
                "只對原理圖符號生效。按實際尺寸繪製的符號始終 1:1 放置。",
                "回路図の記号に適用されます。実寸の記号は常に 1:1 で配置されます。",
                "회로도 기호에 적용됩니다. 실제 크기 기호는 항상 1:1로 배치됩니다.",
                "Gilt für Schaltplansymbole. Maßstabsgetreue Symbole werden immer 1:1 platziert.",
                "S'applique aux symboles de schémas. Les symboles à taille réelle sont toujours placés à 1:1.",
                "Vale per i simboli degli schemi. I simboli a grandezza reale sono sempre posizionati a 1:1.",
                "Se aplica a símbolos de esquemas. Los símbolos a tamaño real siempre se colocan a 1:1." } },
            { "paletteTitle", new[] { "GarveVel Symbols", "GarveVel 符号面板", "GarveVel 符號面板",
                "GarveVel 記号パレット", "GarveVel 기호 팔레트", "GarveVel Symbolpalette",
                "GarveVel Palette de symboles", "GarveVel Palette simboli",
                "GarveVel Paleta de símbolos" } },
            { "ribbonPanel", new[] { "Symbols", "符号", "符號", "記号", "기호", "Symbole",
                "Symboles", "Simboli", "Símbolos" } },
            { "ribbonButton", new[] { "Symbol palette", "符号面板", "符號面板", "記号パレット",
                "기호 팔레트", "Symbolpalette", "Palette de symboles", "Palette simboli", "Paleta de símbolos" } },
            { "ribbonTip", new[] { "Open the symbol palette (command CXSYMBOLS)",
                "打开符号面板（命令 CXSYMBOLS）", "開啟符號面板（指令 CXSYMBOLS）",
                "記号パレットを開く（コマンド CXSYMBOLS）", "기호 팔레트 열기(명령 CXSYMBOLS)",
                "Symbolpalette öffnen (Befehl CXSYMBOLS)",
                "Ouvrir la palette de symboles (commande CXSYMBOLS)",
                "Apri la palette dei simboli (comando CXSYMBOLS)",
                "Abrir la paleta de símbolos (comando CXSYMBOLS)" } },
            { "noResults", new[] { "No symbol found", "没有找到符号", "沒有找到符號", "記号が見つかりません",
                "기호를 찾을 수 없습니다", "Kein Symbol gefunden", "Aucun symbole trouvé",
                "Nessun simbolo trovato", "No se encontró ningún símbolo" } },
            { "noPacks", new[] { "No symbol libraries installed.", "还没有安装符号库。", "尚未安裝符號庫。",
                "記号ライブラリがインストールされていません。", "설치된 기호 라이브러리가 없습니다.",
                "Keine Symbolbibliotheken installiert.", "Aucune bibliothèque de symboles installée.",
                "Nessuna libreria di simboli installata.", "No hay bibliotecas de símbolos instaladas." } },

            // shown while placing
            { "pointPrompt", new[] { "Specify insertion point or [Rotate]",
                "指定插入点或 [旋转(R)]", "指定插入點或 [旋轉(R)]", "挿入点を指定 または [回転(R)]",
                "삽입점 지정 또는 [회전(R)]", "Einfügepunkt angeben oder [Drehen]",
                "Spécifier le point d'insertion ou [Rotation]", "Specificare il punto di inserimento o [Ruota]",
                "Precise el punto de inserción o [Girar]" } },
            { "rotateKeyword", new[] { "Rotate", "旋转", "旋轉", "回転", "회전", "Drehen", "Rotation", "Ruota", "Girar" } },

            // shown after placing
            { "dialogTitle", new[] { "Symbol attributes", "符号属性", "符號屬性", "記号の属性",
                "기호 속성", "Symbolattribute", "Attributs du symbole", "Attributi del simbolo", "Atributos del símbolo" } },
            { "moreAttributes", new[] { "More attributes", "更多属性", "更多屬性", "その他の属性",
                "추가 속성", "Weitere Attribute", "Autres attributs", "Altri attributi", "Más atributos" } },
            { "ok", new[] { "OK", "确定", "確定", "OK", "확인", "OK", "OK", "OK", "Aceptar" } },
            { "cancel", new[] { "Cancel", "取消", "取消", "キャンセル", "취소", "Abbrechen", "Annuler", "Annulla", "Cancelar" } },
            { "noAttributes", new[] { "This symbol has no attributes.", "这个符号没有属性。",
                "這個符號沒有屬性。", "この記号には属性がありません。",
                "이 기호에는 속성이 없습니다.", "Dieses Symbol hat keine Attribute.",
                "Ce symbole n'a pas d'attributs.", "Questo simbolo non ha attributi.",
                "Este símbolo no tiene atributos." } },

            // entitlement
            { "lockedTitle", new[] { "License required", "需要授权", "需要授權", "ライセンスが必要です",
                "라이선스가 필요합니다", "Lizenz erforderlich", "Licence requise", "Licenza necessaria", "Se necesita licencia" } },
            { "lockedText", new[] { "Only a few symbols of {0} are free. Enter your license key to unlock all {1} symbols.",
                "{0} 中只有少数符号可免费使用。输入授权密钥即可解锁全部 {1} 个符号。",
                "{0} 中只有少數符號可免費使用。輸入授權金鑰即可解鎖全部 {1} 個符號。",
                "{0} で無料で使える記号はごく一部です。ライセンスキーを入力すると、全 {1} 個の記号が使えます。",
                "{0}에서 무료로 쓸 수 있는 기호는 일부뿐입니다. 라이선스 키를 입력하면 {1}개 기호를 모두 사용할 수 있습니다.",
                "Nur wenige Symbole von {0} sind kostenlos. Geben Sie Ihren Lizenzschlüssel ein, um alle {1} Symbole freizuschalten.",
                "Seuls quelques symboles de {0} sont gratuits. Saisissez votre clé de licence pour débloquer les {1} symboles.",
                "Solo pochi simboli di {0} sono gratuiti. Inserisci la chiave di licenza per sbloccare tutti i {1} simboli.",
                "Solo unos pocos símbolos de {0} son gratuitos. Introduzca su clave de licencia para desbloquear los {1} símbolos." } },
            { "keyLabel", new[] { "License key", "授权密钥", "授權金鑰", "ライセンスキー", "라이선스 키",
                "Lizenzschlüssel", "Clé de licence", "Chiave di licenza", "Clave de licencia" } },
            { "activate", new[] { "Activate", "激活", "啟用", "有効化", "활성화", "Aktivieren", "Activer", "Attiva", "Activar" } },
            { "buy", new[] { "Buy a license", "购买授权", "購買授權", "ライセンスを購入", "라이선스 구매", "Lizenz kaufen",
                "Acheter une licence", "Acquista una licenza", "Comprar una licencia" } },
            { "close", new[] { "Close", "关闭", "關閉", "閉じる", "닫기", "Schließen", "Fermer", "Chiudi", "Cerrar" } },
            { "activating", new[] { "Activating...", "正在激活...", "正在啟用...", "有効化しています...",
                "활성화하는 중...", "Wird aktiviert...", "Activation...", "Attivazione...", "Activando..." } },
            { "activated", new[] { "License activated. All symbols are unlocked.", "已激活，全部符号已解锁。",
                "已啟用，全部符號已解鎖。", "有効化しました。すべての記号が使えます。",
                "활성화되었습니다. 모든 기호를 사용할 수 있습니다.",
                "Lizenz aktiviert. Alle Symbole sind freigeschaltet.", "Licence activée. Tous les symboles sont débloqués.",
                "Licenza attivata. Tutti i simboli sono sbloccati.", "Licencia activada. Todos los símbolos están desbloqueados." } },
            { "activateFailed", new[] { "Activation failed:", "激活失败：", "啟用失敗：", "有効化に失敗しました：",
                "활성화 실패:", "Aktivierung fehlgeschlagen:", "Échec de l'activation :",
                "Attivazione non riuscita:", "Error de activación:" } },
            { "lockTip", new[] { "Needs a license", "需要授权", "需要授權", "ライセンスが必要",
                "라이선스 필요", "Lizenz erforderlich", "Licence requise", "Richiede una licenza", "Requiere licencia" } },
            { "licenseButton", new[] { "License...", "授权...", "授權...", "ライセンス...", "라이선스...",
                "Lizenz...", "Licence...", "Licenza...", "Licencia..." } },
            { "licensed", new[] { "Licensed", "已授权", "已授權", "ライセンス済み", "라이선스 있음",
                "Lizenziert", "Sous licence", "Con licenza", "Con licencia" } },

            { "recent", new[] { "Recent", "最近使用", "最近使用", "最近使用した記号",
                "최근 사용", "Zuletzt verwendet", "Récents", "Recenti", "Recientes" } },
            { "favorites", new[] { "Favorites", "收藏", "我的最愛", "お気に入り",
                "즐겨찾기", "Favoriten", "Favoris", "Preferiti", "Favoritos" } },

            // language
            { "language", new[] { "Language", "语言", "語言", "言語", "언어", "Sprache", "Langue", "Lingua", "Idioma" } },
            { "languageAuto", new[] { "Automatic", "自动", "自動", "自動", "자동", "Automatisch",
                "Automatique", "Automatica", "Automático" } },
            { "languageRibbonNote", new[] { "The ribbon button changes its language the next time AutoCAD starts.",
                "功能区按钮的语言在下次启动 AutoCAD 后生效。",
                "功能區按鈕的語言在下次啟動 AutoCAD 後生效。",
                "リボンのボタンの言語は、次回 AutoCAD を起動したときに切り替わります。",
                "리본 버튼의 언어는 다음에 AutoCAD를 시작할 때 바뀝니다.",
                "Die Sprache der Menüband-Schaltfläche ändert sich beim nächsten Start von AutoCAD.",
                "La langue du bouton du ruban change au prochain démarrage d'AutoCAD.",
                "La lingua del pulsante della barra multifunzione cambia al prossimo avvio di AutoCAD.",
                "El idioma del botón de la cinta cambia en el próximo inicio de AutoCAD." } },

            { "placeFailed", new[] { "The symbol could not be placed.", "无法放置这个符号。",
                "無法放置這個符號。", "記号を配置できませんでした。",
                "기호를 배치할 수 없습니다.", "Das Symbol konnte nicht platziert werden.",
                "Le symbole n'a pas pu être placé.", "Impossibile posizionare il simbolo.",
                "No se pudo colocar el símbolo." } },
        };

        /// <summary>
        /// Returns the text for key in locale. Example: Get("ok", "ko") finds "ko" at index 4 of
        /// Locales.All and returns row[4], "확인". Get("ok", "pt") finds no index and returns row[0],
        /// "OK".
        /// </summary>
        public static string Get(string key, string locale)
        {
            string[] row;
            // An unknown key returns the key itself, so a missing row shows its key name instead
            // of throwing. A null key makes TryGetValue throw ArgumentNullException.
            if (!Table.TryGetValue(key, out row)) return key;
            // The column is the locale's position in Locales.All, which is why every row above
            // must follow All's order.
            int i = Array.IndexOf(Locales.All, locale);
            // A negative index means an unsupported or null locale, and column 0, English, is
            // used.
            return row[i < 0 ? 0 : i];
        }
    }
}
