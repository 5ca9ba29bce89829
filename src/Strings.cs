/*
 * Holds a fixed lookup table that maps the mod's English interface text to Ukrainian. Each key is
 * the exact English string and each value is its Ukrainian rendering. The entries cover hotkey
 * actions, map object categories, settings captions and hints, status messages, colour and theme
 * names, and unit suffixes. The table is built once, when Strings is first touched, and is then
 * only read by key; nothing in this file changes it afterwards.
 */
using System.Collections.Generic;

namespace OmniMap
{
	/// <summary>
	/// Being static, the class cannot be instantiated, and its one table is reached as
	/// Strings.UkrainianTranslations. Its static field initializer runs before the first use of
	/// that member, so the whole table is ready before any lookup happens. If that initializer
	/// throws, for example on a duplicate key, the runtime reports a TypeInitializationException.
	/// That failure then recurs on every later access to the class for the rest of the process.
	/// </summary>
	public static class Strings
	{
		/// <summary>
		/// The dictionary uses the default string comparer, so lookups are ordinal and
		/// case-sensitive and must match the key character for character. For example, "Close"
		/// returns "Закрити", but "close" or "Close " finds nothing. For the same reason, "m" and "
		/// m" are two separate entries, and the trailing space in "Route to: " and the "#" in
		/// "Route to marker #" are part of their keys. The collection initializer calls Add for
		/// each pair, so adding a key that already exists throws while the class is being
		/// initialized. Marking the field readonly only stops the reference from being replaced.
		/// Entries can still be added or removed at runtime through the dictionary itself.
		/// </summary>
		public static readonly Dictionary<string, string> UkrainianTranslations = new Dictionary<string, string>
		{
			{
				"Game",
				"Гра"
			},
			{
				"Mod",
				"Мод"
			},
			{
				"Open / close settings",
				"Відкрити / закрити налаштування"
			},
			{
				"Full map",
				"Повна карта"
			},
			{
				"Place marker at crosshair",
				"Мітка за прицілом"
			},
			{
				"Clear markers and routes",
				"Прибрати мітки та маршрути"
			},
			{
				"Show / hide minimap",
				"Показати / сховати мінікарту"
			},
			{
				"Minimap zoom in",
				"Мінікарта: наблизити"
			},
			{
				"Minimap zoom out",
				"Мінікарта: віддалити"
			},
			{
				"Toggle map rotation",
				"Обертання карти вкл / викл"
			},
			{
				"Cycle automatic route",
				"Перемкнути автомаршрут"
			},
			{
				"Other players",
				"Інші гравці"
			},
			{
				"Allied drones / minions",
				"Союзні дрони та міньйони"
			},
			{
				"Enemies",
				"Звичайні вороги"
			},
			{
				"Elites",
				"Елітні вороги"
			},
			{
				"Bosses / champions",
				"Боси та чемпіони"
			},
			{
				"Small chests",
				"Малі скрині"
			},
			{
				"Large chests",
				"Великі скрині"
			},
			{
				"Legendary chests",
				"Легендарні скрині"
			},
			{
				"Lunar pods",
				"Місячні кокони"
			},
			{
				"Void chests / cradles",
				"Скрині Безодні"
			},
			{
				"Equipment barrels",
				"Бочки зі спорядженням"
			},
			{
				"Category chests",
				"Тематичні скрині"
			},
			{
				"Special chests (adaptive, lockbox, cache)",
				"Особливі скрині"
			},
			{
				"Multishop terminals",
				"Мультимагазини"
			},
			{
				"Shrines",
				"Святині"
			},
			{
				"Printers / cauldrons",
				"Принтери та котли"
			},
			{
				"Scrappers",
				"Переробники"
			},
			{
				"Broken drones / turrets",
				"Зламані дрони та турелі"
			},
			{
				"Barrels",
				"Бочки"
			},
			{
				"Other interactables",
				"Інші об'єкти"
			},
			{
				"Teleporter",
				"Телепортер"
			},
			{
				"Portals",
				"Портали"
			},
			{
				"Dropped items",
				"Випалі предмети"
			},
			{
				"N",
				"Пн"
			},
			{
				"drag to move · wheel = zoom",
				"тягніть — переміщення · колесо — масштаб"
			},
			{
				"m",
				"м"
			},
			{
				"Center",
				"До гравця"
			},
			{
				"Clear marks",
				"Прибрати мітки"
			},
			{
				"Terrain",
				"Рельєф"
			},
			{
				"Settings",
				"Налаштування"
			},
			{
				"Close",
				"Закрити"
			},
			{
				"LMB drag - pan · wheel - zoom · LMB on icon - route · RMB - marker (RMB on marker removes it) · M / Esc - close",
				"ЛКМ-перетягування — зсув · колесо — масштаб · ЛКМ по значку — маршрут · ПКМ — мітка (ПКМ по мітці — видалити) · M / Esc — закрити"
			},
			{
				"Marker",
				"Мітка"
			},
			{
				"Route to marker #",
				"Маршрут до мітки №"
			},
			{
				"Route cleared",
				"Маршрут прибрано"
			},
			{
				"Route to: ",
				"Маршрут: "
			},
			{
				"Marker placed",
				"Мітку поставлено"
			},
			{
				"Markers and routes cleared",
				"Мітки та маршрути прибрано"
			},
			{
				"Nothing under the crosshair",
				"Під прицілом нічого немає"
			},
			{
				"Barrel",
				"Бочка"
			},
			{
				"white items",
				"білих предм."
			},
			{
				"green items",
				"зелених предм."
			},
			{
				"red items",
				"червоних предм."
			},
			{
				"lunar coins",
				"місячних монет"
			},
			{
				"Bazaar portal",
				"Портал до Базару"
			},
			{
				"Gold portal",
				"Золотий портал"
			},
			{
				"Celestial portal",
				"Небесний портал"
			},
			{
				"Void Fields portal",
				"Портал на Арену"
			},
			{
				"Artifact portal",
				"Портал артефактів"
			},
			{
				"Void portal",
				"Портал Безодні"
			},
			{
				"Portal",
				"Портал"
			},
			{
				"Minimap",
				"Мінікарта"
			},
			{
				"Location name",
				"Назва локації"
			},
			{
				"Objects & icons",
				"Об'єкти та значки"
			},
			{
				"Route & markers",
				"Маршрут і мітки"
			},
			{
				"hide",
				"сховати"
			},
			{
				"Press a key to bind (Esc - cancel)...",
				"Натисніть клавішу для прив'язки (Esc - скасувати)..."
			},
			{
				"This key is already in use",
				"Ця клавіша вже зайнята"
			},
			{
				"The game action keeps its binding, both will fire.",
				"Дія гри збереже прив'язку, спрацюють обидві."
			},
			{
				"The other binding will be cleared.",
				"Іншу прив'язку буде скинуто."
			},
			{
				"Yes, replace",
				"Так, замінити"
			},
			{
				"Cancel",
				"Скасувати"
			},
			{
				"Reset",
				"Скинути"
			},
			{
				"Auto",
				"Авто"
			},
			{
				"Show minimap",
				"Показувати мінікарту"
			},
			{
				"Shape",
				"Форма"
			},
			{
				"Square",
				"Квадрат"
			},
			{
				"Round",
				"Коло"
			},
			{
				"Corner",
				"Кут екрана"
			},
			{
				"Top-right",
				"Зверху праворуч"
			},
			{
				"Top-left",
				"Зверху ліворуч"
			},
			{
				"Bottom-right",
				"Знизу праворуч"
			},
			{
				"Bottom-left",
				"Знизу ліворуч"
			},
			{
				"Size",
				"Розмір"
			},
			{
				"Opacity",
				"Прозорість"
			},
			{
				"Zoom: radius, m",
				"Масштаб: радіус, м"
			},
			{
				"Offset X",
				"Відступ по X"
			},
			{
				"Offset Y",
				"Відступ по Y"
			},
			{
				"Tip: with this window open drag the minimap with the mouse, wheel changes the zoom.",
				"Підказка: поки вікно відкрите, мінікарту можна рухати мишею, а колесом змінювати масштаб."
			},
			{
				"Reset position and size",
				"Скинути положення та розмір"
			},
			{
				"Behaviour",
				"Поведінка"
			},
			{
				"Rotate with camera",
				"Обертати разом з камерою"
			},
			{
				"North marker",
				"Позначка півночі"
			},
			{
				"Pin important icons to the edge",
				"Притискати важливі значки до краю"
			},
			{
				"Arrows for objects far above / below",
				"Стрілки для об'єктів вище / нижче"
			},
			{
				"Camera view cone",
				"Конус огляду камери"
			},
			{
				"Distance rings",
				"Кільця відстані"
			},
			{
				"Dark outline around icons",
				"Темний контур навколо значків"
			},
			{
				"Border",
				"Рамка"
			},
			{
				"Draw a border",
				"Малювати рамку"
			},
			{
				"Colour",
				"Колір"
			},
			{
				"Accent",
				"Акцент"
			},
			{
				"White",
				"Білий"
			},
			{
				"Dark",
				"Темний"
			},
			{
				"Custom",
				"Свій"
			},
			{
				"Width",
				"Товщина"
			},
			{
				"Shows the name of the stage you are on next to the minimap.",
				"Показує назву локації, в якій ви перебуваєте, поруч із мінікартою."
			},
			{
				"Show location name",
				"Показувати назву локації"
			},
			{
				"Position",
				"Розташування"
			},
			{
				"Below the minimap",
				"Під мінікартою"
			},
			{
				"Above the minimap",
				"Над мінікартою"
			},
			{
				"Text colour",
				"Колір тексту"
			},
			{
				"Font size",
				"Розмір шрифту"
			},
			{
				"Stage number before the name",
				"Номер етапу перед назвою"
			},
			{
				"Dark plate behind the text",
				"Темна підкладка під текстом"
			},
			{
				"Second line",
				"Другий рядок"
			},
			{
				"My coordinates",
				"Мої координати"
			},
			{
				"Distance to the teleporter",
				"Відстань до телепортера"
			},
			{
				"Level image",
				"Зображення рівня"
			},
			{
				"Render real level geometry",
				"Малювати справжню геометрію рівня"
			},
			{
				"Layers",
				"Шари"
			},
			{
				"Ground",
				"Земля"
			},
			{
				"Ground + props",
				"Земля + об'єкти"
			},
			{
				"Everything",
				"Усе"
			},
			{
				"Hide roofs above, m",
				"Зріз дахів вище, м"
			},
			{
				"Depth below, m",
				"Глибина вниз, м"
			},
			{
				"Brightness",
				"Яскравість"
			},
			{
				"Shadow lift (dark stages)",
				"Підйом тіней (темні локації)"
			},
			{
				"Updates per second",
				"Оновлень за секунду"
			},
			{
				"Texture size",
				"Розмір текстури"
			},
			{
				"Lower update rate / texture size = more FPS.",
				"Менша частота й розмір текстури — більше FPS."
			},
			{
				"Characters",
				"Персонажі"
			},
			{
				"Chests",
				"Скрині"
			},
			{
				"Objects",
				"Об'єкти"
			},
			{
				"Navigation",
				"Навігація"
			},
			{
				"Icons",
				"Значки"
			},
			{
				"Icon size",
				"Розмір значків"
			},
			{
				"Enemy marker size",
				"Розмір маркерів ворогів"
			},
			{
				"Hide opened chests / used shrines",
				"Ховати відкриті скрині та використані святині"
			},
			{
				"Real item icons for dropped items",
				"Справжні іконки випалих предметів"
			},
			{
				"Teleporter charge radius",
				"Радіус зарядки телепортера"
			},
			{
				"Names on the full map",
				"Назви на повній карті"
			},
			{
				"Click the icon or the pencil next to a row to change its icon, colour and size. Arrow icons point where the character is looking.",
				"Натисніть на значок або олівець біля рядка, щоб змінити значок, колір і розмір. Значки-стрілки показують, куди дивиться персонаж."
			},
			{
				"all",
				"усі"
			},
			{
				"none",
				"жодного"
			},
			{
				"Icon",
				"Значок"
			},
			{
				"Default icon",
				"Типовий значок"
			},
			{
				"This icon rotates to match where the character is looking.",
				"Цей значок повертається в бік погляду персонажа."
			},
			{
				"Auto: chests and shrines use the colour of their tier / type.",
				"Авто: скрині та святині беруть колір свого рівня / виду."
			},
			{
				"Reset this icon",
				"Скинути цей значок"
			},
			{
				"Markers",
				"Мітки"
			},
			{
				"Place a marker with the key (default N) at the crosshair, or with right click on the full map. Left click on an icon on the full map selects it as a route target.",
				"Мітку можна поставити клавішею (типово N) за прицілом або правою кнопкою на повній карті. Лівий клік по значку на повній карті обирає його ціллю маршруту."
			},
			{
				"Max markers",
				"Максимум міток"
			},
			{
				"Marker colour",
				"Колір мітки"
			},
			{
				"Show markers on the game screen",
				"Показувати мітки на екрані гри"
			},
			{
				"Game ping also creates a marker",
				"Ігровий пінг ставить мітку"
			},
			{
				"Clear all markers and routes",
				"Прибрати всі мітки та маршрути"
			},
			{
				"Routes",
				"Маршрути"
			},
			{
				"Route to the active marker",
				"Маршрут до активної мітки"
			},
			{
				"Route to the object selected on the map",
				"Маршрут до обраного на карті об'єкта"
			},
			{
				"Also draw the route in the 3D world",
				"Малювати маршрут і в ігровому світі"
			},
			{
				"Line width",
				"Товщина лінії"
			},
			{
				"Route colour",
				"Колір маршруту"
			},
			{
				"Automatic route",
				"Автоматичний маршрут"
			},
			{
				"Off",
				"Вимк"
			},
			{
				"Nearest chest",
				"Найближча скриня"
			},
			{
				"Nearest shrine",
				"Найближча святиня"
			},
			{
				"Nearest dropped item",
				"Найближчий предмет"
			},
			{
				"Nearest portal",
				"Найближчий портал"
			},
			{
				"Nearest interactable",
				"Найближчий об'єкт"
			},
			{
				"Dashed line = no walkable path was found, straight line is shown.",
				"Пунктир — прохідного шляху не знайдено, показано пряму."
			},
			{
				"Open it with the Full map key (see Settings > Hotkeys).",
				"Відкривається клавішею повної карти (див. Налаштування > Гарячі клавіші)."
			},
			{
				"Window size",
				"Розмір вікна"
			},
			{
				"Initial zoom: half-height, m",
				"Початковий масштаб, м"
			},
			{
				"Open full map",
				"Відкрити повну карту"
			},
			{
				"Start a run first.",
				"Спочатку зайдіть у забіг."
			},
			{
				"Language",
				"Мова"
			},
			{
				"Object and stage names follow the game's own language.",
				"Назви об'єктів і локацій беруться з мови самої гри."
			},
			{
				"Following the game's language until you pick one here.",
				"Зараз мова мода збігається з мовою гри, доки ви не оберете свою."
			},
			{
				"Follow the game language",
				"Як у грі"
			},
			{
				"More languages: put a <code>.json file into the plugin's lang folder (key = English text).",
				"Інші мови: покладіть файл <код>.json у теку lang поруч із плагіном (ключ — англійський текст)."
			},
			{
				"Interface",
				"Інтерфейс"
			},
			{
				"Scale",
				"Масштаб"
			},
			{
				"Drag the title bar to move the window, the corner to resize it.",
				"Тягніть заголовок, щоб рухати вікно, і кут, щоб змінювати розмір."
			},
			{
				"Colors",
				"Кольори"
			},
			{
				"Gradient: color A",
				"Градієнт: колір A"
			},
			{
				"Gradient: color B",
				"Градієнт: колір B"
			},
			{
				"Background",
				"Тло"
			},
			{
				"Hotkeys",
				"Гарячі клавіші"
			},
			{
				"Click a key box, then press the new key (Esc - cancel, right click - clear). Each action has a main and an extra key.",
				"Натисніть на поле клавіші, потім на нову клавішу (Esc - скасувати, права кнопка - очистити). У кожної дії є основна та додаткова клавіша."
			},
			{
				"Main",
				"Основна"
			},
			{
				"Extra",
				"Додаткова"
			},
			{
				"Reset all hotkeys",
				"Скинути всі клавіші"
			},
			{
				"Reset ALL Omni Map settings",
				"Скинути ВСІ налаштування Omni Map"
			},
			{
				"All settings were reset.",
				"Усі налаштування скинуто."
			},
			{
				"Version",
				"Версія"
			},
			{
				"Default",
				"Стандартна"
			},
			{
				"Crimson",
				"Багряна"
			},
			{
				"Emerald",
				"Смарагдова"
			},
			{
				"Violet",
				"Фіолетова"
			},
			{
				"Amber",
				"Бурштинова"
			},
			{
				"Rose",
				"Рожева"
			},
			{
				"Mono",
				"Монохром"
			},
			{
				"Rainbow",
				"Веселка"
			},
			{
				"Sunset",
				"Захід сонця"
			},
			{
				"Ocean",
				"Океан"
			},
			{
				"Neon",
				"Неон"
			},
			{
				"Custom color",
				"Свій колір"
			},
			{
				"Custom gradient",
				"Свій градієнт"
			},
			{
				"Midnight",
				"Північ"
			},
			{
				"Black",
				"Чорний"
			},
			{
				"Graphite",
				"Графіт"
			},
			{
				"Navy",
				"Темно-синій"
			},
			{
				"Forest",
				"Лісовий"
			},
			{
				"Wine",
				"Винний"
			},
			{
				" m",
				" м"
			}
		};
	}
}
